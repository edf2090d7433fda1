/*
 * Checks the steps from the port choice to the version list: the port typed by Connect, the page
 * the wizard routes to on what the port answers, and what the setup and options pages show. The
 * Unit process is started with different --product, --version and --no-getip arguments, or not
 * started at all, and each test compares the page that Connect or WaitFor returns. One test also
 * picks a version and checks the chosen index and ARM file in Context.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class SetupTests
    {
        [Fact]
        public void FindsUnitOnChosenPortAndOffersItsVersions()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--product UNITI --version 3.1.7"))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                firmware.AddVersion("UNITI", "3.2.0");
                Assert.Equal("Page4Options", run.Connect());
                // The port combo box must list Unit.Port among its items, read on the UI thread
                // through WizardRun.Ui.
                Assert.Contains(Unit.Port, WizardRun.Ui(() => ((ComboBox)run.Find("Page2Connection", "_portComboBox")).Items.Cast<string>().ToArray()));
                Assert.Equal("UNITI", run.Text("Page3Setup", "_productModelLabel"));
                Assert.Equal("127.0.0.1", run.Text("Page3Setup", "_networkAddressLabel"));
                ListBox versions = (ListBox)run.Find("Page4Options", "_versionListBox");
                // The versions are listed highest first, 3.2.0 then 3.1.8, the reverse of the
                // order in which they were written.
                Assert.Equal(new[] { "3.2.0", "3.1.8" }, WizardRun.Ui(() => versions.Items.Cast<string>().ToArray()));

                // Index 1 picks 3.1.8, so Context must hold 1 as SelectedUpgrade and the ARM file
                // from the 3.1.8 folder.
                WizardRun.Ui(() => versions.SelectedIndex = 1);
                run.Click("Next");
                Assert.Equal("Page5UpgradeARM", run.WaitFor("Page5UpgradeARM", 5));
                Assert.Equal(1, run.Context.SelectedUpgrade);
                Assert.Equal(Path.Combine(FirmwareFolder.Root, "UNITI", "3.1.8", "ARM", "arm.srec"), run.Context.FirmwareFileARM.FullName);
            }
        }

        [Fact]
        public void BackAndOnAgainDuringTheScanWaitsForTheNewScan()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--no-getip"))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                run.Show();
                run.Click("Next");
                run.WaitFor("Page2Connection", 5);
                run.Type("Page2Connection", "_portComboBox", Unit.Port);
                run.Click("Next");
                Assert.Equal("Page3Setup", run.WaitFor("Page3Setup", 5));
                // The unit's silence on GETIP keeps the scan going for a second.
                System.Threading.Thread.Sleep(300);
                // Both clicks are queued on the UI thread and run in order without waiting for
                // each other, so Next is pressed while the first scan may still be running. The
                // wizard must come back to Page3Setup and then reach Page3dSetup.
                run.Click("Back");
                run.Click("Next");
                Assert.Equal("Page3Setup", run.WaitFor("Page3Setup", 5));
                Assert.Equal("Page3dSetup", run.WaitFor("Page3dSetup"));
            }
        }

        [Theory]
        [InlineData("/dev/ttyNOSUCHPORT", null, "Page3eSetup")]
        [InlineData("/dev/ptmx", null, "Page3bSetup")]
        [InlineData(Unit.Port, "--product NDS", "Page3fSetup")]
        [InlineData(Unit.Port, "--product UNITI", "Page4aOptions")]
        public void RoutesOnWhatThePortAnswers(string port, string unitArgs, string page)
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = unitArgs == null ? null : new Unit(unitArgs))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                Assert.Equal(page, run.Connect(port));
            }
        }

        [Fact]
        public void UnitWithoutNetworkReplyMayGoOnToTheVersions()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            using (Unit unit = new Unit("--no-getip"))
            using (WizardRun run = new WizardRun())
            {
                firmware.AddVersion("UNITI", "3.1.8");
                Assert.Equal("Page3dSetup", run.Connect());
                // With no reply to the network query, Context must mark the unit as a legacy
                // system, and Next must still lead on to Page4aOptions.
                Assert.True(run.Context.IsLegacySystem);
                run.Click("Next");
                Assert.Equal("Page4aOptions", run.WaitFor("Page4aOptions", 5));
            }
        }
    }
}
