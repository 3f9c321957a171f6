namespace libPCSC
{
    // Namespace libPCSC, not libSmartCard: see CertHelper.cs (001 has CardManager.Classes.ECCBundle with empty constructors).
    /// <summary>
    /// An EC public key (the point 04||X||Y) and its size in bits.
    /// </summary>
    public class ECCBundle
    {
        public byte[] bPublicKey;

        public int KeySizeInBits { get; }

        public ECCBundle(byte[] publicKey, int keySizeInBits)
        {
            bPublicKey = publicKey;
            KeySizeInBits = keySizeInBits;
        }
    }
}
