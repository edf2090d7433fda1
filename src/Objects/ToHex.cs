using System.Text;

namespace UpgradeWizard.Objects
{
    /// <summary>
    /// Hex text of a byte range, two upper-case digits a byte.
    /// </summary>
    public static class ToHex
    {
        public static string Convert(byte[] data, int offset, uint length)
        {
            StringBuilder text = new StringBuilder((int)length * 2);
            for (int i = offset; i < offset + length; i++)
            {
                text.Append(data[i].ToString("X2"));
            }
            return text.ToString();
        }
    }
}
