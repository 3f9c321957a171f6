namespace libSmartCard.Utility
{
    /// <summary>
    /// One key container of the card's CSP (minidriver) application: its map file record (GUID, flags, key sizes)
    /// and its TSEC file entry (secret = key reference, PIN, algorithm, key type, associated key, flags, certificate EF).
    /// </summary>
    public class MiniDriverContainerInfo
    {
        /// <summary>Slot of the container in the map and TSEC files (0-based).</summary>
        public int Index { get; set; }
        public string Guid { get; set; }
        /// <summary>Map file flags: 01 valid container, 02 default container.</summary>
        public byte MapFlags { get; set; }
        public int SignatureKeySize { get; set; }
        public int KeyExchangeKeySize { get; set; }
        public byte SecretId { get; set; }
        public byte PinId { get; set; }
        public byte AlgoId { get; set; }
        /// <summary>1 RSA, 2 EC.</summary>
        public byte KeyType { get; set; }
        /// <summary>Key reference of the container whose key this one is associated with; 0 for none.</summary>
        public byte AssociatedKey { get; set; }
        public byte Flags { get; set; }
        /// <summary>FID of the certificate EF in the CSP application (hex).</summary>
        public string CertFile { get; set; }
        /// <summary>The certificate EF holds a certificate.</summary>
        public bool HasCertificate { get; set; }
        /// <summary>The DF name of the CSP application (hex).</summary>
        public string Application { get; set; }
        public bool IsDefault => (MapFlags & 0x02) != 0;
        public int KeySize => KeyExchangeKeySize != 0 ? KeyExchangeKeySize : SignatureKeySize;
    }

    /// <summary>The same container as the first-generation CSP page shows it.</summary>
    public class ContainerInfo : MiniDriverContainerInfo
    {
    }

    /// <summary>A file of the current DF as the directory listing gives it.</summary>
    public class FileEntry
    {
        /// <summary>FID (hex).</summary>
        public string MyID { get; set; }
        /// <summary>"DF" or "EF".</summary>
        public string MyTag { get; set; }
    }
}

namespace libSmartCard
{
    public enum TCOSVersionNumber { Unknown, TCOS_2_0, TCOS_3_0, TCOS_4_0, Masked }

    /// <summary>Cache modes of the CSP driver (registry value CacheMode).</summary>
    public enum CacheMode { NO_CACHE, TCOS3_PERSISTENT_CACHE, TCOS3_EXACT_CACHE, TCOS3_PERSISTENT_SMART_CACHE, TCOS3_EXACT_SMART_CACHE }

    /// <summary>Cache modes of TCOS 3 cards: CacheMode values OR-ed with 120 (persistent, exact) or 128 (smart).</summary>
    public enum TCosCacheMode
    {
        TCOS3_CACHE_OFF = 0, TCOS3_PERSISTENT_CACHE = 121, TCOS3_EXACT_CACHE = 122,
        TCOS3_PERSISTENT_SMART_CACHE = 131, TCOS3_EXACT_SMART_CACHE = 132
    }

    public enum PinCacheMode { NONE, NORMAL, TIMED, SMART }

    public enum TCOSGlobalPinCacheMode { UNKNOWN = -1 }

    /// <summary>IDs of the card's configuration file E003: entries id (1 byte), length (1 byte), value (big-endian).</summary>
    public enum ConfigID { IDHID_SETUP_I_FLAGS = 0x01, IDHID_ONLINE_STATUS_FILE_CACHE_MODE = 0x02 }
}
