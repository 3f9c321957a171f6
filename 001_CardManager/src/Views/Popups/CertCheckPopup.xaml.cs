/*
 * Shows an X509 certificate in certPanel and stores an online-check flag. On construction both
 * check result labels reset to "-", and every BasePanel in validationImages is flagged to redraw.
 * OK closes with no result.
 */
using System.Security.Cryptography.X509Certificates;

namespace CardManager.Views.Popups;

public partial class CertCheckPopup : BasePopup
{
    private bool onlineCheck;

	public X509Certificate2 Cert { set => certPanel.Cert = value; }
    public bool OnlineCheck { set => this.onlineCheck = value; }

	public CertCheckPopup(X509Certificate2 c, bool oc)
	{
		InitializeComponent();
		Cert = c;
        OnlineCheck = oc;
        Check();
    }

    private void ButtonOk_Clicked(object? sender, EventArgs e) => Close();

    private void Check()
    {
        OfflineCheckResult.Text = "-";
        OnlineCheckResult.Text = "-";
        for (int i = 0; i < validationImages.Children.Count; i++)
            if (validationImages.Children[i] is BasePanel)
                (validationImages.Children[i] as BasePanel)!.Redraw = true;
    }

}
