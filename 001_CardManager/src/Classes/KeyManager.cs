/*
 * Holds a private SmartCard reference and declares the magic numbers that tag Windows CNG
 * elliptic-curve key blobs. It has an instance constructor that takes the card and a static
 * constructor.
 */
using libSmartCard;

namespace CardManager.Classes
{
    public class KeyManager
    {
        /// <summary>
        /// This enum is internal, so only this assembly can use these tags. Each name pairs ECDH or
        /// ECDSA with a P-256, P-384 or P-521 curve and a public or private blob, giving twelve
        /// values.
        /// </summary>
        internal enum KeyBlobMagicNumber
        {
            BCRYPT_ECDH_PUBLIC_P256_MAGIC = 827016005,
            BCRYPT_ECDH_PRIVATE_P256_MAGIC = 843793221,
            BCRYPT_ECDH_PUBLIC_P384_MAGIC = 860570437,
            BCRYPT_ECDH_PRIVATE_P384_MAGIC = 877347653,
            BCRYPT_ECDH_PUBLIC_P521_MAGIC = 894124869,
            BCRYPT_ECDH_PRIVATE_P521_MAGIC = 910902085,
            BCRYPT_ECDSA_PUBLIC_P256_MAGIC = 827540293,
            BCRYPT_ECDSA_PRIVATE_P256_MAGIC = 844317509,
            BCRYPT_ECDSA_PUBLIC_P384_MAGIC = 861094725,
            BCRYPT_ECDSA_PRIVATE_P384_MAGIC = 877871941,
            BCRYPT_ECDSA_PUBLIC_P521_MAGIC = 894649157,
            BCRYPT_ECDSA_PRIVATE_P521_MAGIC = 911426373,
        }

        private SmartCard MyCard;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyManager(SmartCard card) { }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static KeyManager() { }
    }
}
