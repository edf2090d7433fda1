/*
 * Checks that the wizard's title ends with the highest firmware version found on disk for one
 * product.
 */
using System.Text;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleEndsWithHighestSuperUniFirmwareVersion()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            {
                foreach (string version in new[] { "3.1.7", "2.10.0" })
                {
                    // Each version gets a one-line ARM file holding only an S9 end record, plus a
                    // streamer file. The wizard is made only after both are written, and 3.1.7 is
                    // expected in the title as 3.01.007.
                    firmware.Add("SUPERU", version, "ARM", "main.srec", Encoding.ASCII.GetBytes("S9030000FC\n"));
                    firmware.Add("SUPERU", version, "SeDMP1-1", "streamer.bcd", new byte[] { 1 });
                }
                using (WizardRun run = new WizardRun())
                {
                    Assert.EndsWith(" 3.01.007", run.Wizard.Text);
                }
            }
        }
    }
}
