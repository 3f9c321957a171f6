using System.Security.Cryptography.X509Certificates;
using CardManager.Classes;

namespace CardManager.Views;

/// <summary>Shows a certificate (CertInfo or X509Certificate2): subject, issuer and validity.</summary>
public class CertPanel : VerticalStackLayout
{
    public object Cert
    {
        set
        {
            Clear();
            if ((value as CertInfo ?? (value is X509Certificate2 c ? new CertInfo(c) : null)) is not CertInfo info) return;
            Add(new Label { Text = "Subject: " + info.Subject });
            Add(new Label { Text = "Issued by: " + info.IssuedBy });
            Add(new Label { Text = "Valid from " + info.ValidFrom + " to " + info.ValidTo });
        }
    }
}

/// <summary>A drawn view (one per check result); Redraw draws it again.</summary>
public class BasePanel : GraphicsView
{
    public bool Redraw { set { if (value) Invalidate(); } }
}
