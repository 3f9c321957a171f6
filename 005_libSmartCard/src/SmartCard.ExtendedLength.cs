using System;

namespace libSmartCard
{
    public partial class SmartCard
    {
        /// <summary>
        /// Whether Send may build extended-length APDUs (CardManager's setting "assume extended length"). When off, data
        /// over 255 bytes goes by command chaining (CLA bit 0x10) and an Le over 256 is sent as 00.
        /// </summary>
        public static bool ExtendedLength { get; set; } = true;

        /// <summary>Without extended length: sends all but the last 255 bytes of data chained and leaves the last piece in data;
        /// returns the first failing answer, otherwise null.</summary>
        private CardResponse ShortOnly(byte cla, byte ins, byte p1, byte p2, ref byte[] data, ref int le, string function)
        {
            if (le > 256) le = 0;
            while (data != null && data.Length > 255)
            {
                byte[] part = new byte[255], rest = new byte[data.Length - 255];
                Array.Copy(data, part, 255);
                Array.Copy(data, 255, rest, 0, rest.Length);
                CardResponse r = Send((byte)(cla | 0x10), ins, p1, p2, part, -1, function);
                if (!r.Success) return r;
                data = rest;
            }
            return null;
        }
    }
}
