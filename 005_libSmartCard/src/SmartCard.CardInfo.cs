using System.Text;

namespace libSmartCard
{
    /// <summary>
    /// What CardManager (001) reads of a card beyond the core: its start state, chip, memory and OS version.
    /// </summary>
    public partial class SmartCard
    {
        /// <summary>
        /// Brings the card to the state the app starts from: the MF selected.
        /// </summary>
        public void SetGlobals()
        {
            Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 });
        }

        /// <summary>
        /// Chip type (GET DATA 01 01, ASCII); null when the card does not tell.
        /// </summary>
        public string GetChipType()
        {
            CardResponse r = Send(0x00, 0xCA, 0x01, 0x01, null, 0);
            return r.Success ? Encoding.ASCII.GetString(r.Response) : null;
        }

        /// <summary>
        /// Total memory of the card in bytes (GET DATA 01 02); -1 when the card does not tell.
        /// </summary>
        public int GetCardMemory() => GetDataInt(0x02);

        /// <summary>
        /// Free memory of the card in bytes (GET DATA 01 03); -1 when the card does not tell.
        /// </summary>
        public int GetFreeMemory() => GetDataInt(0x03);

        /// <summary>
        /// OS version "major.minor": the last word of the card type text from the ATR ("NAME major.minor").
        /// </summary>
        public string GetOSVersion()
        {
            string type = getCardType();
            return string.IsNullOrEmpty(type) ? null : type.Substring(type.LastIndexOf(' ') + 1);
        }

        private int GetDataInt(byte p2)
        {
            CardResponse r = Send(0x00, 0xCA, 0x01, p2, null, 0);
            if (!r.Success || r.Response == null || r.Response.Length == 0 || r.Response.Length > 4) return -1;
            int value = 0;
            foreach (byte b in r.Response) value = (value << 8) | b;
            return value;
        }
    }
}
