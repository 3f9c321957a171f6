namespace libSmartCard
{
    /// <summary>
    /// A PIN (or PUK) as the card lists it in its authentication-object file (see SmartCard.getPinsAndCrKeys).
    /// </summary>
    public class PinInfo
    {
        public string Label { get; internal set; }
        /// <summary>The PIN's reference (P2 of VERIFY, CHANGE REFERENCE DATA, RESET RETRY COUNTER).</summary>
        public byte PinID { get; internal set; }
        public int MinLength { get; internal set; }
        /// <summary>The longest PIN the card stores.</summary>
        public int StoredLength { get; internal set; }
        /// <summary>Reference of the PUK or challenge-response key that unblocks this PIN; 0: none.</summary>
        public byte ResetByID { get; internal set; }
        /// <summary>Another object names this one as its unblocking PIN.</summary>
        public bool IsPuk { get; internal set; }
        public override string ToString() { return Label; }
    }

    /// <summary>
    /// A challenge-response key (16-byte AES key): authenticated with GET CHALLENGE and EXTERNAL AUTHENTICATE.
    /// </summary>
    public class CRKeyInfo
    {
        public string Label { get; internal set; }
        public byte CrKeyID { get; internal set; }
        /// <summary>Reference of the PUK that unblocks this key; 0: none.</summary>
        public byte ResetByID { get; internal set; }
        public override string ToString() { return Label; }
    }

    /// <summary>A key description record; CardManager's PIN page holds one but reads nothing from it.</summary>
    public class KeyDRecord { }

    /// <summary>
    /// Parameters of the next change command, set by CardManager's PinHandlingViewModel: Parameter06 is the
    /// reference of the PIN or challenge-response key to change (SmartCard.ChangeCrKey sends it), Parameter07 the
    /// PIN that resets it, Parameter05 a mode (0).
    /// </summary>
    public static class SecureMessaging
    {
        public static byte Parameter05 { get; set; }
        public static byte Parameter06 { get; set; }
        public static byte Parameter07 { get; set; }
    }
}
