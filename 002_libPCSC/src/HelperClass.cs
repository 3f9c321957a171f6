using System;
using System.Text;

namespace libPCSC
{
    /// <summary>
    /// Hex and Base64 conversions shared by every part (HexPDU, SBConvert and the 004 commands call these).
    /// </summary>
    public static class HelperClass
    {
        /// <summary>Hex string to bytes; null for null, odd-length or non-hex input.</summary>
        public static byte[] HexStringToByte(string hex)
        {
            if (hex == null || hex.Length % 2 != 0) return null;
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
            {
                int hi = Nibble(hex[2 * i]), lo = Nibble(hex[2 * i + 1]);
                if (hi < 0 || lo < 0) return null;
                b[i] = (byte)(hi << 4 | lo);
            }
            return b;
        }

        /// <summary>Hex string to int; -1 on failure.</summary>
        public static int HexStringToInt(string hex)
        {
            int v;
            return int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out v) ? v : -1;
        }

        public static string HexValuesToHexString(byte[] data) => data == null ? "" : HexValuesToHexString(data, 0, data.Length);

        /// <summary>Upper-case hex of data[offset .. offset+length-1], no separators.</summary>
        public static string HexValuesToHexString(byte[] data, int offset, int length)
        {
            StringBuilder sb = new StringBuilder(length * 2);
            for (int i = offset; i < offset + length; i++) sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }

        public static string Base64Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static int Nibble(char c) =>
            c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
    }
}
