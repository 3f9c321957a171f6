using libPCSC.pcscWrapper;

namespace libSmartCard
{
    /// <summary>
    /// State of one PIN as SmartCard.getPinStatus reads it from the card.
    /// </summary>
    public class PinStatus
    {
        /// <summary>The PIN exists on the card (in the selected application).</summary>
        public bool Found { get; internal set; }
        /// <summary>Still in its transport (null-PIN) state.</summary>
        public bool NullPin { get; internal set; }
        public bool Locked { get; internal set; }
        /// <summary>Tries left (from 63Cx); 0 when the card does not tell (e.g. 9000: already verified).</summary>
        public int RetryCount { get; internal set; }
        /// <summary>The card's status word, e.g. 0x63C3.</summary>
        public int statusword { get; internal set; }
    }

    /// <summary>
    /// Raised by CardFactory.ReaderChanged when a card is inserted or removed or a reader comes or goes.
    /// </summary>
    public class ReaderChangedArgs : System.EventArgs
    {
        public readerChange Changed { get; }

        public ReaderChangedArgs(readerChange changed) { Changed = changed; }
    }
}
