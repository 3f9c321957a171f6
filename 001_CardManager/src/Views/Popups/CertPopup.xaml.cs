/*
 * Shows a CertInfo in certPanel, set once in the constructor; the OK button closes the popup
 * without a result.
 */
using CardManager.Classes;
using System;

namespace CardManager.Views.Popups;

public partial class CertPopup : BasePopup
{
    public CertInfo Cert
    {
        set
        {
            this.certPanel.Cert = value;
        }
    }

    public CertPopup(CertInfo certInfo)
    {
        InitializeComponent();
        Cert = certInfo;
    }

    private void ButtonOk_Clicked(object? sender, EventArgs e) => Close();
}
