using System.Globalization;
using CardManager.Classes;

namespace CardManager;

/// <summary>
/// The application: its one window holds the shell. Settings tells it when the UI language or the menu lock changes.
/// </summary>
public class App : Application
{
    private AppShell Shell => Windows.Count > 0 ? Windows[0].Page as AppShell : null;

    /// <summary>The settings saved by the Settings page are read back at the start.</summary>
    public App()
    {
        Global.AppGlobalSettings.Load();
        // Colours the PIN popups read from the application's resources (there is no App.xaml).
        Resources["popup_PrimaryBackground"] = Colors.WhiteSmoke;
        Resources["popup_PrimarySolidBrush"] = Colors.White;
    }

    protected override Window CreateWindow(IActivationState activationState) => new Window(new AppShell());

    /// <summary>The UI culture was changed: resources and the menu texts follow it.</summary>
    public void NotifyCultureChanged()
    {
        LocalizationResourceManager.Instance.SetCulture(CultureInfo.CurrentUICulture);
        Shell?.ChangeLanguage();
    }

    /// <summary>The menu lock was switched: a locked menu stays open, an unlocked one is a flyout again.</summary>
    public void NotifyMenuLockChanged()
    {
        if (Shell == null) return;
        Shell.Model.FlyoutMode = Global.AppGlobalSettings.LockMenu ? FlyoutBehavior.Locked : FlyoutBehavior.Flyout;
        Shell.UpdateMenu(false);
    }
}
