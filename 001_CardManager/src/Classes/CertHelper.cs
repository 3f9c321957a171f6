/*
 * Pairs a KeyInfo with an X509Certificate2 and a read-only Rank in the CertCache value type. The
 * outer CertHelper class has only a parameterless constructor and holds no state.
 */
using System.Security.Cryptography.X509Certificates;

namespace CardManager.Classes
{
    public class CertHelper
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CertHelper() { }

        /// <summary>
        /// A default(CertCache) has a null K, a null Cert and a Rank of zero. Copies of the struct
        /// share the same KeyInfo and certificate objects.
        /// </summary>
        public struct CertCache
        {
            public KeyInfo K;
            public X509Certificate2 Cert;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public CertCache(KeyInfo k, X509Certificate2 cert) { }

            public int Rank
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get;
            }
        }
    }
}
