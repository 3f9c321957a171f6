/*
 * Declares a private SmartCard field and a constructor that takes a SmartCard; the class exposes
 * no other members.
 */
using libSmartCard;

namespace CardManager.Classes
{
    public class CertificateManager
    {
        private SmartCard MyCard;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CertificateManager(SmartCard card) { }
    }
}
