using System.Collections.Generic;
using libPCSC;

namespace libSmartCard
{
    /// <summary>
    /// The card's directory listing (proprietary 80 AA).
    /// </summary>
    public partial class SmartCard
    {
        /// <summary>
        /// FIDs (hex) of the DFs (dfs) or of the EFs of the current DF (80 AA 01|02 00); empty when there are none (6A82)
        /// or the card refuses the listing.
        /// </summary>
        public List<string> ListDirectory(bool dfs)
        {
            CardResponse r = Send(0x80, 0xAA, (byte)(dfs ? 0x01 : 0x02), 0x00, null, 0);
            List<string> fids = new List<string>();
            for (int i = 0; r.Success && i + 1 < r.Response.Length; i += 2)
                fids.Add(HelperClass.HexValuesToHexString(r.Response, i, 2));
            return fids;
        }
    }
}
