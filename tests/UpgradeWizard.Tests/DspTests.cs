/*
 * Runs the wizard past the options page with DSP firmware and a DSP bootloader in the version
 * folder, and checks whether the bootloader upload page appears, what the unit wrote and where
 * each failure ends. The Unit is started with --bootloader 1.4.2 or 2.0.0: with 1.4.2 the
 * bootloader page Page5zUpgradeDSPBootloader is expected before Page6UpgradeDSP, and with 2.0.0
 * the wizard goes straight to Page6UpgradeDSP. Failures come from deleting a DSP file during the
 * run or from a step the unit is told to refuse, and Retry must repeat the upload and fail the
 * same way again.
 */
using System.IO;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class DspTests
    {
        [Fact]
        public void UploadsTheDspBootloaderWhenTheUnitHasAnOldOne()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--bootloader 1.4.2"))
            using (WizardRun run = new WizardRun())
            {
                // With dsp and bootloader set, AddVersion adds DSP/dsp.ldr of 1500 bytes and
                // DSP/boot.ldr of 900 bytes whose first four bytes are the ASCII text BoOt.
                firmware.AddVersion("UNITI", "3.1.8", dsp: true, bootloader: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page5zUpgradeDSPBootloader", run.WaitFor("Page5zUpgradeDSPBootloader"));
                Assert.Equal("Page6UpgradeDSP", run.WaitFor("Page6UpgradeDSP"));
                // The file that the wizard picked as its DSP bootloader must match, byte for byte,
                // what the unit wrote as dspboot.ldr.
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileDSPBootloader.FullName), unit.Received("dspboot.ldr"));
                Assert.Equal("100%", run.Text("Page5zUpgradeDSPBootloader", "_uploadingLabel"));
            }
        }

        [Fact]
        public void UploadsTheDspAndSkipsACurrentBootloader()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--bootloader 2.0.0"))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", dsp: true, bootloader: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page6UpgradeDSP", run.WaitFor("Page6UpgradeDSP"));
                Assert.Equal("Page7UpgradeStreamer", run.WaitFor("Page7UpgradeStreamer"));
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileDSP.FullName), unit.Received("dsp.ldr"));
                // No dspboot.ldr in the unit's Out folder shows that the bootloader upload was
                // skipped for the 2.0.0 unit.
                Assert.False(File.Exists(Path.Combine(unit.Out, "dspboot.ldr")));
                Assert.Equal("100%", run.Text("Page6UpgradeDSP", "_uploadingLabel"));
            }
        }

        [Theory]
        [InlineData("1.4.2", "boot.ldr", "Page5zaUpgradeDSPBootloader")]
        [InlineData("2.0.0", "dsp.ldr", "Page6aUpgradeDSP")]
        public void FileThatCannotBeOpenedEndsOnItsErrorPage(string bootloader, string file, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--bootloader " + bootloader))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", dsp: true, bootloader: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                // Deleting only after the ARM upload page appears keeps the file in place while
                // Next leaves the options page, so it is missing only by the time the DSP steps
                // open it.
                Assert.Equal("Page5UpgradeARM", run.WaitFor("Page5UpgradeARM", 5));
                File.Delete(Path.Combine(FirmwareFolder.Root, "UNITI", "3.1.8", "DSP", file));
                Assert.Equal(page, run.WaitFor(page));
            }
        }

        [Theory]
        [InlineData("1.4.2", "STARTDSPUPGRADE", "Page5zbUpgradeDSPBootloader")]
        [InlineData("2.0.0", "STARTDSPUPGRADE", "Page6bUpgradeDSP")]
        [InlineData("1.4.2", "UPLOADDSPCODE", "Page5zcUpgradeDSPBootloader")]
        [InlineData("2.0.0", "UPLOADDSPCODE", "Page6cUpgradeDSP")]
        public void StepTheUnitRefusesEndsOnItsErrorPageAndRetryRunsItAgain(string bootloader, string refused, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--bootloader " + bootloader, "--refuse " + refused))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", dsp: true, bootloader: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                // Both the ARM and the CD uploads come first, so the wait is 90 seconds.
                Assert.Equal(page, run.WaitFor(page, 90));
                // Only the UPLOADDSPCODE rows check the retries label, which must read 5.
                if (refused == "UPLOADDSPCODE")
                {
                    Assert.Equal("5", run.Text(page, "_retriesLabel"));
                }

                run.Click("Retry");
                // Retry must return to the upload page that the row's bootloader version leads to,
                // and the same refusal must then end on the same error page again.
                string upload = bootloader == "1.4.2" ? "Page5zUpgradeDSPBootloader" : "Page6UpgradeDSP";
                Assert.Equal(upload, run.WaitFor(upload, 5));
                Assert.Equal(page, run.WaitFor(page, 90));
            }
        }
    }
}
