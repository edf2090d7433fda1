/*
 * Drives the wizard from the options page through the ARM and CD firmware uploads against a Unit
 * process on the serial port, then checks the bytes the unit wrote, the labels left on the upload
 * pages and the page the wizard ends on. Each test makes a fresh firmware folder, starts a Unit
 * and creates a WizardRun, and the using statements dispose them in reverse order: the wizard and
 * its open port first, the folder last. Connect must return Page4aOptions before Next starts the
 * uploads. Failures come from deleting a firmware file, passing --refuse to the unit, or writing
 * an S-record with a corrupted checksum.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class ArmCdTests
    {
        [Fact]
        public void UploadsArmFirmwareThenGoesToTheCd()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                // With cd set, AddVersion writes ARM/arm.srec with 20 data records, the SeDMP1-1
                // streamer file and CD/cd.srec with 12 data records, all under Root/UNITI/3.1.8.
                firmware.AddVersion("UNITI", "3.1.8", cd: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                // WaitFor returns whatever page is showing when the page arrives or after 60
                // seconds, so a stuck wizard fails this assertion with the name of the page it
                // stopped on.
                Assert.Equal("Page5yUpgradeCD", run.WaitFor("Page5yUpgradeCD"));
                // The whole file that the wizard chose as its ARM firmware must match, byte for
                // byte, the arm.srec that the unit wrote to its Out folder; Received throws if
                // that file was never written.
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileARM.FullName), unit.Received("arm.srec"));
                // Text finds the page by name in Wizard.Pages rather than taking the active one,
                // so labels on the ARM page can still be read after the sheet has moved on to the
                // CD page.
                Assert.Equal("Success", run.Text("Page5UpgradeARM", "_reprogrammingLabel"));
                Assert.Equal("100%", run.Text("Page5UpgradeARM", "_uploadingLabel"));
            }
        }

        [Fact]
        public void UploadsCdFirmwareThenGoesToTheStreamer()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", cd: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                // The 90 seconds cover both uploads, because the ARM page comes before the CD page
                // on the way to the streamer.
                Assert.Equal("Page7UpgradeStreamer", run.WaitFor("Page7UpgradeStreamer", 90));
                Assert.Equal(File.ReadAllBytes(run.Context.FirmwareFileCD.FullName), unit.Received("cd.srec"));
                Assert.Equal("Success", run.Text("Page5yUpgradeCD", "_reprogrammingLabel"));
                Assert.Equal("100%", run.Text("Page5yUpgradeCD", "_uploadingLabel"));
            }
        }

        [Theory]
        [InlineData("ARM", "Page5aUpgradeARM")]
        [InlineData("CD", "Page5yaUpgradeCD")]
        public void FirmwareFileThatCannotBeOpenedEndsOnItsErrorPage(string folder, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", cd: true);
                Assert.Equal("Page4aOptions", run.Connect());
                // For the ARM row this gives Firmware/UNITI/3.1.8/ARM/arm.srec and for the CD row
                // Firmware/UNITI/3.1.8/CD/cd.srec, the same paths AddVersion wrote.
                string file = Path.Combine(FirmwareFolder.Root, "UNITI", "3.1.8", folder, folder.ToLower() + ".srec");
                if (folder == "ARM")
                {
                    File.Delete(file);
                }
                run.Click("Next");
                if (folder == "CD")
                {
                    // The CD file is deleted only once the ARM upload is showing, so it is still
                    // present when Next leaves the options page and is missing by the time the CD
                    // upload opens it.
                    Assert.Equal("Page5UpgradeARM", run.WaitFor("Page5UpgradeARM", 5));
                    File.Delete(file);
                }
                Assert.Equal(page, run.WaitFor(page));
            }
        }

        [Theory]
        [InlineData("FW_DNLD", "Page5bUpgradeARM")]
        [InlineData("PIC_DNLD", "Page5ybUpgradeCD")]
        public void RefusedStartEndsOnItsErrorPage(string refused, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--refuse " + refused))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8", cd: true);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal(page, run.WaitFor(page));
                Assert.Equal("Failed", run.Context.Reprogramming.ToString());
            }
        }

        [Fact]
        public void RecordTheUnitRefusesFailsTheArmUploadAndRetryRunsItAgain()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                // Srec XORs the checksum of data record 4, at address 64, with 0x55, so only that
                // record carries a wrong checksum. It is the sixth line of the file: the S0
                // header, records 0 to 3, then record 4, which matches the 6 lines expected as
                // sent.
                firmware.AddVersion("UNITI", "3.1.8", badArmRecord: 4);
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page5cUpgradeARM", run.WaitFor("Page5cUpgradeARM"));
                Assert.Equal("6", run.Text("Page5cUpgradeARM", "_linesSentLabel"));
                Assert.Equal("5", run.Text("Page5cUpgradeARM", "_retriesLabel"));
                // The unit's Out folder must hold no arm.srec after the failed upload.
                Assert.False(File.Exists(Path.Combine(unit.Out, "arm.srec")));

                // Retry must first bring back the ARM upload page within 5 seconds, and then the
                // same bad record must end the upload on the error page again.
                run.Click("Retry");
                Assert.Equal("Page5UpgradeARM", run.WaitFor("Page5UpgradeARM", 5));
                Assert.Equal("Page5cUpgradeARM", run.WaitFor("Page5cUpgradeARM"));
            }
        }

        [Fact]
        public void LineThePicRefusesFailsTheCdUpload()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                // AddVersion was called without cd here, so this file is the only CD firmware. Its
                // data record 2 has the bad checksum, the fourth line after the S0 header and
                // records 0 and 1, which matches the 4 lines expected as sent.
                firmware.Add("UNITI", "3.1.8", "CD", "cd.srec", FirmwareFolder.Srec("3.1.8", 12, 2));
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page5ycUpgradeCD", run.WaitFor("Page5ycUpgradeCD", 90));
                Assert.Equal("4", run.Text("Page5ycUpgradeCD", "_linesSentLabel"));
                Assert.Equal("5", run.Text("Page5ycUpgradeCD", "_retriesLabel"));

                run.Click("Retry");
                Assert.Equal("Page5yUpgradeCD", run.WaitFor("Page5yUpgradeCD", 5));
            }
        }

        [Fact]
        public void CancelDuringTheUploadAsksThenStopsAndCloses()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit())
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                Assert.Equal("Page4aOptions", run.Connect());
                run.Click("Next");
                Assert.Equal("Page5UpgradeARM", run.WaitFor("Page5UpgradeARM", 5));

                // Click queues the press without waiting, so Answer can find the modal question
                // and close it with No; the sheet must stay visible and Context.Cancelled stay
                // false.
                run.Click("Cancel");
                run.Answer(DialogResult.No);
                Assert.True(WizardRun.Ui(() => run.Wizard.Visible));
                Assert.False(run.Context.Cancelled);

                run.Click("Cancel");
                run.Answer(DialogResult.Yes);
                Assert.True(run.Context.Cancelled);
                // A form shown with Show is disposed when it closes, so IsDisposed shows that the
                // sheet closed after the Yes answer.
                Assert.True(WizardRun.Ui(() => run.Wizard.IsDisposed));
                // The 8-second wait gives an upload that kept running time to write arm.srec, so
                // its absence afterwards shows the upload stopped.
                System.Threading.Thread.Sleep(8000);
                Assert.False(File.Exists(Path.Combine(unit.Out, "arm.srec")));
            }
        }
    }
}
