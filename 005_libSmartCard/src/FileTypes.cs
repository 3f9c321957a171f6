namespace libSmartCard.Types
{
    /// <summary>
    /// Life cycle status byte of a file (FCP tag 8A, ISO 7816-4).
    /// </summary>
    public enum LifeCycleStatus : byte { OperationalActivated = 0x05 }

    /// <summary>
    /// File descriptor byte of an EF (FCP tag 82, ISO 7816-4).
    /// </summary>
    public enum InternalFileType : byte { Transparent = 0x01 }

    /// <summary>
    /// Access rules for a new certificate file; FCP turns them into its security attributes.
    /// </summary>
    public enum ACL { Certificate_TCOS2, Certificate_TCOS3 }
}
