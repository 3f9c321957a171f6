/*
 * Value type that carries an ECC private key, its public key, the ECCurve and the size in bits.
 * Copying the struct copies the array references, so every copy shares the same key bytes.
 */
using System.Security.Cryptography;

namespace CardManager.Classes
{
    public struct ECCKeyData
    {
        public byte[] PrivateKey;
        public byte[] PublicKey;
        public ECCurve Curve;
        public int KeySizeInBits;

        public byte[] PublicTLV
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }
    }
}
