using System.Globalization;

namespace CardManager;

/// <summary>
/// The application: its one window holds the shell. Settings tells it when the UI language or the menu lock changes.
/// </summary>
public class App : Application
{
    private AppShell Shell => Windows.Count > 0 ? Windows[0].Page as AppShell : null;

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
        Shell.Model.FlyoutMode = Shell.Model.FlyoutMode == FlyoutBehavior.Locked ? FlyoutBehavior.Flyout : FlyoutBehavior.Locked;
        Shell.UpdateMenu(false);
    }
}
