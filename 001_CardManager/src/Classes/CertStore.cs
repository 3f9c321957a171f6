/*
 * Takes the first certificate that HelperClass.GetCertificates returns and makes it
 * Client.Instance.MyX509Cert. X509ViewModel.X509Cert is left holding only that certificate's
 * CertInfo. With no certificates, or a null list, both stay as they were.
 */
using System.Diagnostics;
using CardManager.ViewModels;
using libSmartCard;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace CardManager.Classes
{
    public class CertStore
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CertStore()
        {
            HelperClass.Instance.SetTraceFlags();
            List<X509Certificate2> certificates = HelperClass.GetCertificates();
            if (certificates != null && certificates.Count != 0)
            {
                Debug.WriteLine("HasPrivateKeys: " + certificates.Count);
                foreach (X509Certificate2 cert in certificates)
                {
                    CertInfo certInfo = new CertInfo(cert);
                    X509ViewModel.X509Cert.Add(certInfo);

                    // The first pass always matches certificates[0], so the loop never goes past
                    // one certificate. The clear removes both the row added just before and any
                    // earlier rows.
                    if (cert.Equals(certificates[0]))
                    {
                        certInfo = new CertInfo(cert);
                        Client.Instance.MyX509Cert = cert;
                        X509ViewModel.X509Cert.Clear();
                        X509ViewModel.X509Cert.Add(certInfo);
                        break;
                    }
                }
                certificates.Clear();
            }
        }
    }
}
