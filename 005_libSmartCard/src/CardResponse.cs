using libPCSC;

namespace libSmartCard
{
    /// <summary>
    /// A card's answer: the status word and the data without it.
    /// </summary>
    public class CardResponse
    {
        /// <summary>True when SW is 9000.</summary>
        public bool Success { get { return SW == unchecked((short)0x9000); } }
        /// <summary>SW1 SW2 as one short (9000 is stored as -28672; ToString("X") prints 9000).</summary>
        public short SW { get; }
        /// <summary>The answer data without SW1 SW2 (empty, never null).</summary>
        public byte[] Response { get; }
        public string ResponseHexString { get { return HelperClass.HexValuesToHexString(Response); } }
        public string Info { get; }
        /// <summary>Name of the operation that produced the answer.</summary>
        public string Function { get; }

        public CardResponse(byte sw1, byte sw2, byte[] data, string info, string function)
        {
            SW = unchecked((short)(sw1 << 8 | sw2));
            Response = data ?? new byte[0];
            Info = info;
            Function = function;
        }

        /// <summary>From a raw R-APDU (data followed by SW1 SW2).</summary>
        internal CardResponse(byte[] rapdu, string function)
            : this(rapdu[rapdu.Length - 2], rapdu[rapdu.Length - 1], Data(rapdu), HelperClass.HexValuesToHexString(rapdu, rapdu.Length - 2, 2), function) { }

        private static byte[] Data(byte[] rapdu)
        {
            byte[] d = new byte[rapdu.Length - 2];
            System.Array.Copy(rapdu, d, d.Length);
            return d;
        }
    }
}
