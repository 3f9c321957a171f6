using libSmartCard.Utility;

namespace libSmartCard
{
    public partial class SmartCard
    {
        /// <summary>While set, every raw exchange through Transmit is logged to it (CardManager's Smart APDU page).</summary>
        public SmartApduLogger Logger { get; set; }
    }
}
