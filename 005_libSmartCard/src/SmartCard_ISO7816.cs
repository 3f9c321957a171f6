using System.Linq;
using libPCSC.pcscWrapper;

namespace libSmartCard
{
    /// <summary>
    /// A card speaking plain ISO 7816-4 (the kind CardFactory creates).
    /// </summary>
    public class SmartCard_ISO7816 : SmartCard
    {
        internal SmartCard_ISO7816(IpcscWrapper wrapper, System.UIntPtr context, string reader) : base(wrapper, context, reader) { }

        /// <summary>
        /// Display name of the PIN for this card and application: the label of the first PIN (not a PUK) the card lists
        /// (getPinsAndCrKeys) that is specific to a DF (reference bit 8 set) when an aid is given, else of a global one;
        /// "PIN" when the card lists none.
        /// </summary>
        public string getPinName(string cardNumber, string aid)
        {
            PinInfo pin = getPinsAndCrKeys().OfType<PinInfo>().FirstOrDefault(p => !p.IsPuk && (p.PinID >= 0x80) == (aid != ""));
            return pin == null ? "PIN" : pin.Label;
        }
    }
}
