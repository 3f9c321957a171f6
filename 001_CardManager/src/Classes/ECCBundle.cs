/*
 * Groups an elliptic-curve private and public key with certificate bytes, P12 file bytes and a P12
 * password, all in public, mutable fields. The five-argument constructor accepts all of these; the
 * two-argument one takes only the key pair.
 */
namespace CardManager.Classes
{
    public class ECCBundle
    {
        public byte[] bPrivateKey;
        public byte[] bPublicKey;
        public byte[] bCertificate;
        public byte[] P12File;
        public string P12Password;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ECCBundle(byte[] bprivate, byte[] bpublic, byte[] cert, byte[] p12, string p12PWD) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ECCBundle(byte[] bprivate, byte[] bpublic) { }

        /// <summary>
        /// This is a get-only auto-property, so only a constructor can assign it. Later writes to
        /// bCertificate do not change the value it returns.
        /// </summary>
        public bool CertThere
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// This read-only value is fixed at construction and is not recomputed when bPrivateKey or
        /// bPublicKey are replaced.
        /// </summary>
        public int KeySizeInBits
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }
    }
}
