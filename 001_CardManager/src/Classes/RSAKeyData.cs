/*
 * Value type that carries RSA key components as separate byte arrays, the public exponent and the
 * size in bits, with two get-only byte-array encodings of the public part.
 */
namespace CardManager.Classes
{
    /// <summary>
    /// Copying this struct copies only the array references, so every copy shares the same
    /// component bytes.
    /// </summary>
    public struct RSAKeyData
    {
        public byte[] M;
        public byte[] P;
        public byte[] Q;
        public byte[] DP;
        public byte[] DQ;
        public byte[] InvQ;
        public byte[] PubExponent;
        public int KeySizeInBits;

        public byte[] PublicTLV
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// This is a second public encoding alongside PublicTLV, named for TCOS4, so callers choose
        /// between the two.
        /// </summary>
        public byte[] PublicTLVTCOS4
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }
    }
}
