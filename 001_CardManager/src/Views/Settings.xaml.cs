using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Views;
using System.Globalization;
using LanguageResource = CardManager.Resources.Localization.LocalizedResources;

namespace CardManager.Views;

public partial class Settings : BasePage
{
	/// <summary>
	/// Write-only setter; handlers go through BindingContext. It is the layout's own, so it stays while the layout is
	/// moved into a wrapper (BasePage.LoadBaseLayout); an inherited one would go and reset the check boxes.
	/// </summary>
	public SettingsViewModel Model
	{
		set => Layout.BindingContext = value;
	}

    public Settings()
    {
        InitializeComponent();
        BindText();
        DetailTitle = LanguageResource.SettingsPage_Title;
        SizeChanged += OnPageSizeChanged;
        Model = new SettingsViewModel();
        // A dark theme gets a light background and a light theme a dark one.
        if (Application.Current.RequestedTheme == AppTheme.Dark)
        {
            Layout.BackgroundColor = Color.FromArgb("#E4E7EB");
        }
        else
        {
            Layout.BackgroundColor = Color.FromArgb("#242424");
        }
    }

    protected override void Init()
    {
    }

    private void SelectedLanguage_Changed(object sender, EventArgs e)
    {
        CultureInfo currentCulture;
        switch (LanguagePicker.SelectedIndex)
        {
            // With no selection, the specific culture is made from the parent of the current
            // culture.
            case -1:
                currentCulture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentCulture.Parent.Name);
                break;

            default:
                // The picker index must stay in line with SettingsViewModel.ValidLanguages.
                currentCulture = CultureInfo.CreateSpecificCulture(SettingsViewModel.ValidLanguages[LanguagePicker.SelectedIndex]);
                break;
        }
        // All four culture settings are set so that new threads and the resource lookups use the
        // same language.
        Thread.CurrentThread.CurrentCulture = currentCulture;
        Thread.CurrentThread.CurrentUICulture = currentCulture;
        CultureInfo.DefaultThreadCurrentCulture = currentCulture;
        CultureInfo.DefaultThreadCurrentUICulture = currentCulture;
        LanguageResource.Culture = new CultureInfo(currentCulture.Name);  // Bind C key does not work with CultureInfo.DefaultThreadCurrentUICulture
        Global.AppGlobalSettings.Language = currentCulture.Name;
        (Application.Current as App).NotifyCultureChanged();
        DetailTitle = LanguageResource.SettingsPage_Title;
    }

    private void LockMenu_Changed(object sender, CheckedChangedEventArgs e)
    {
        Global.AppGlobalSettings.LockMenu = e.Value;
        (Application.Current as App).NotifyMenuLockChanged();
    }

    private void UsePinPad_Changed(object sender, CheckedChangedEventArgs e)
    {
        Global.AppGlobalSettings.UsePinPad = e.Value;
    }

    private void UseExtendedLength_Changed(object sender, CheckedChangedEventArgs e)
    {
        Global.AppGlobalSettings.ExtendedLength = e.Value;
    }

    private void OnlyValidMSCPEntries_Changed(object sender, CheckedChangedEventArgs e)
    {
        Global.AppGlobalSettings.OnlyMSCPCerts = e.Value;
    }

    private void OnlineCheck_Changed(object sender, CheckedChangedEventArgs e)
    {
        Global.AppGlobalSettings.OnlineCertCheck = e.Value;
        // The notice is shown only when the online check is turned off.
        if (e.Value == false)
        {
            _ = this.ShowPopupAsync(new TextPopup(LanguageResource.SettingsPage_OnlineCheck_Title, LanguageResource.SettingsPage_OnlineCheck_Help));
        }
    }

    protected override void OnAppearing()
    {
    }

    protected override void OnDisappearing()
    {
        // Settings are saved each time the page is left.
        Program.ConfigurationSave();
    }

    /// <summary>
    /// Will be called initially at least once, even if size is -1/-1.
    /// BindingContext events are often called initially, beyond the initial OnPageSizeChanged() run.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPageSizeChanged(object sender, EventArgs e)
    {
    }
}
