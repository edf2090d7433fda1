/*
 * Checks how UpgradeContext picks firmware versions for a product from the firmware folder, and
 * which files it assigns once a version is selected.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace UpgradeWizard.Tests
{
    public class UpgradeContextTests
    {
        [Fact]
        public void KeepsOnlyVersionsWithOneArmFileAndAStreamerFolder()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            {
                // Only 1.0.0 is complete. Version 1.1.0 has an ARM file but no streamer folder,
                // 1.2.0 has a streamer folder but no ARM file, and 1.3.0 gets a second ARM file,
                // which rules it out.
                firmware.AddVersion("UNITI", "1.0.0");
                firmware.Add("UNITI", "1.1.0", "ARM", "arm.srec", new byte[1]);
                firmware.Add("UNITI", "1.2.0", "SeDMP1-1", "streamer.bcd", new byte[1]);
                firmware.AddVersion("UNITI", "1.3.0");
                firmware.Add("UNITI", "1.3.0", "ARM", "second.srec", new byte[1]);

                UpgradeContext context = new UpgradeContext { RawProductName = "UNITI" };

                Assert.Equal(new[] { "1.0.0" }, context.AvailableFirmwareVersions.Select(d => d.Name));
            }
        }

        [Fact]
        public void TellsTheDspBootloaderByItsHeader()
        {
            using (FirmwareFolder firmware = new FirmwareFolder())
            {
                firmware.AddVersion("UNITI", "1.0.0", dsp: true);
                // Named to sort before the firmware file, so only the header can tell them apart.
                firmware.Add("UNITI", "1.0.0", "DSP", "a.ldr", Encoding.ASCII.GetBytes("BoOt loader"));
                UpgradeContext context = new UpgradeContext { RawProductName = "UNITI" };
                // The extra loader file does not cost the version its place in the list.
                Assert.Single(context.AvailableFirmwareVersions);

                context.SelectedUpgrade = 0;

                Assert.Equal("dsp.ldr", context.FirmwareFileDSP.Name);
                // Although a.ldr sorts first, its header marks it as the bootloader, which leaves
                // dsp.ldr as the DSP firmware.
                Assert.Equal("a.ldr", context.FirmwareFileDSPBootloader.Name);
            }
        }
    }
}
