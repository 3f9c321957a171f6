/*
 * Copies four display strings out of an X509Certificate2: the subject, the issuer, and the start
 * and end of its validity. The dates stay as the text the certificate class formats, so they can't
 * be sorted or compared as dates. The constructor needs a non-null certificate.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace CardManager.Classes
{
    public class CertInfo
    {
        private string _Subject;
        public string Subject        
        {
            get { return _Subject; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting Subject also writes the new value to the debug output, so each CertInfo
                // built logs its subject.
                _Subject = value;
                Debug.WriteLine(value);
            }
        }

        private string _IssuedBy; 
        public string IssuedBy
        {
            get { return _IssuedBy; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _IssuedBy = value;
            }
        }

        private string _ValidFrom; 
        public string ValidFrom
        {
            get { return _ValidFrom; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ValidFrom = value;
            }
        }

        private string _ValidTo;
        public string ValidTo
        {
            get { return _ValidTo; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ValidTo = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CertInfo(X509Certificate2 cert)
        {
            Subject = cert.Subject;
            IssuedBy = cert.Issuer;
            ValidFrom = cert.GetEffectiveDateString();
            ValidTo = cert.GetExpirationDateString();
        }
    }
}
