using libPCSC.pcscWrapper;

namespace libSmartCard
{
    /// <summary>
    /// A card speaking plain ISO 7816-4 (the kind CardFactory creates).
    /// </summary>
    public class SmartCard_ISO7816 : SmartCard
    {
        internal SmartCard_ISO7816(IpcscWrapper wrapper, System.UIntPtr context, string reader) : base(wrapper, context, reader) { }

        /// <summary>Display name of the PIN for this card and application (the card stores no PIN names).</summary>
        public string getPinName(string cardNumber, string aid) { return "PIN"; }
    }
}
