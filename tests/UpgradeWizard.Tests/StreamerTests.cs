/*
 * Drives the upgrade wizard end to end against a local unit, using a temporary firmware folder as
 * the source of the firmware. Each test opens the firmware folder, the unit and the wizard run in
 * nested using blocks, so all three are disposed when the test ends, even after a failed assert.
 * The tests assert on the page names that Connect and WaitFor return. They also compare the files
 * the unit received byte for byte with the firmware files the wizard context selected.
 */
using System.IO;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class StreamerTests
    {
        [Fact]
        public void UpgradesEveryPartThenTheStreamerAndFinishes()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                // Adding the CD and DSP parts makes the run upgrade every part, which the file
                // checks further down confirm.
                firmware.AddVersion("UNITI", "3.1.8", cd: true, dsp: true);
                // With default unit arguments, connecting lands on the options page, and Next
                // there starts the upgrade.
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page7UpgradeStreamer", run.WaitFor("Page7UpgradeStreamer", 120));
                Assert.Equal("Page8Complete", run.WaitFor("Page8Complete", 240));
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileStreamer.FullName), unit.Received("streamer.bcd"));
                Assert.True(File.Exists(Path.Combine(unit.Out, "arm.srec")));
                Assert.True(File.Exists(Path.Combine(unit.Out, "cd.srec")));
                Assert.True(File.Exists(Path.Combine(unit.Out, "dsp.ldr")));
                Assert.Equal("100%", run.Text("Page7UpgradeStreamer", "_uploadingLabel"));

                run.Click("Finish");
                // The pause gives the Finish click time to close the wizard before its disposal is
                // checked.
                System.Threading.Thread.Sleep(1000);
                Assert.True(WizardRun.Ui(() => run.Wizard.IsDisposed));
            }
        }

        [Fact]
        public void UnitWithoutAddressAsksForItAndThenUpgrades()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--no-getip"))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                // Started with --no-getip, the unit makes Connect stop at the setup page instead
                // of the options page. So the test selects the first version itself and jumps
                // straight to the streamer step.
                Assert.Equal("Page3dSetup", run.Connect());
                run.Context.SelectedUpgrade = 0;
                run.Jump("Page7UpgradeStreamer");
                // The streamer step turns aside to a page asking for the unit's address. Typing
                // the loopback address and pressing Next returns to the streamer step.
                Assert.Equal("Page7dUpgradeStreamer", run.WaitFor("Page7dUpgradeStreamer", 120));

                run.Type("Page7dUpgradeStreamer", "_ipAddressTextBox", "127.0.0.1");
                run.Click("Next");
                Assert.Equal("Page7UpgradeStreamer", run.WaitFor("Page7UpgradeStreamer", 5));
                Assert.Equal("Page8Complete", run.WaitFor("Page8Complete", 240));
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileStreamer.FullName), unit.Received("streamer.bcd"));
            }
        }

        /// <summary>
        /// Each unit argument makes one streamer step fail and names the error page expected for
        /// it. Both refusals lead to the same page.
        /// </summary>
        [Theory]
        [InlineData("--sedmp SEDMP3", "Page7eUpgradeStreamer")]
        [InlineData("--refuse UPDATE", "Page7bUpgradeStreamer")]
        [InlineData("--refuse POST", "Page7bUpgradeStreamer")]
        [InlineData("--stall-install", "Page7cUpgradeStreamer")]
        public void StreamerStepThatFailsEndsOnItsErrorPage(string unitArgs, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit(unitArgs))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                Assert.Equal("Page4aOptions", run.Connect());
                run.Context.SelectedUpgrade = 0;
                run.Jump("Page7UpgradeStreamer");
                Assert.Equal(page, run.WaitFor(page, 240));
                // A failed step must leave no streamer file on the unit.
                Assert.False(File.Exists(Path.Combine(unit.Out, "streamer.bcd")));

                // Retry reruns the streamer step, which fails the same way again, so the same
                // error page is reached a second time.
                run.Click("Retry");
                Assert.Equal("Page7UpgradeStreamer", run.WaitFor("Page7UpgradeStreamer", 5));
                Assert.Equal(page, run.WaitFor(page, 240));
            }
        }
    }
}
