using libSmartCard;

namespace CardManager.Classes
{
    /// <summary>
    /// Key entry read from a PKCS#15 structure, with the card and application path needed to reach
    /// its files.
    /// </summary>
    public class PKCS15KeyInfo : KeyInfo
    {
        private SmartCard card;
        /// <summary>
        /// Path to the PKCS#15 application on the card; key file references are resolved beneath
        /// it.
        /// </summary>
        private byte[] applicationPath;
        private string tcosId;
        private byte[] storedKeyHash;

        public SmartCard MyCard
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public byte[] ApplicationPathBytes
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string TCOSId
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Whether the entry uses record-based storage instead of whole files.
        /// </summary>
        public bool IsRecordBased
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// Hash of the subject key, used to match the key with its certificate.
        /// </summary>
        public byte[] SubjectKeyHash
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }
    }
}
