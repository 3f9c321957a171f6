using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels;

/// <summary>
/// Bindable shell state. Each setter raises PropertyChanged only when the value actually changes,
/// which avoids repeated UI updates.
/// </summary>
public class AppShellViewModel : INotifyPropertyChanged
{
    private Microsoft.Maui.FlyoutBehavior flyoutMode;
    /// <summary>
    /// The string passed must match the property name that XAML binds to, or the change is never
    /// seen.
    /// </summary>
    public Microsoft.Maui.FlyoutBehavior FlyoutMode { set { if (flyoutMode != value) { flyoutMode = value; OnPropertyChanged("FlyoutMode"); } } }

    private bool isVisibleHome;
    public bool IsVisibleHome { set { if (isVisibleHome != value) { isVisibleHome = value; OnPropertyChanged("IsVisibleHome"); } } }
    private bool isVisibleSettings;
    public bool IsVisibleSettings { set { if (isVisibleSettings != value) { isVisibleSettings = value; OnPropertyChanged("IsVisibleSettings"); } } }
    private bool isVisiblePinHandling;
    public bool IsVisiblePinHandling { set { if (isVisiblePinHandling != value) { isVisiblePinHandling = value; OnPropertyChanged("IsVisiblePinHandling"); } } }
    private bool isVisiblePersonal;
    public bool IsVisiblePersonal { set { if (isVisiblePersonal != value) { isVisiblePersonal = value; OnPropertyChanged("IsVisiblePersonal"); } } }
    private bool isVisiblePKCS15;
    public bool IsVisiblePKCS15 { set { if (isVisiblePKCS15 != value) { isVisiblePKCS15 = value; OnPropertyChanged("IsVisiblePKCS15"); } } }
    private bool isVisibleSmartApdu;
    public bool IsVisibleSmartApdu { set { if (isVisibleSmartApdu != value) { isVisibleSmartApdu = value; OnPropertyChanged("IsVisibleSmartApdu"); } } }
    private bool isVisibleFileBrowser;
    public bool IsVisibleFileBrowser { set { if (isVisibleFileBrowser != value) { isVisibleFileBrowser = value; OnPropertyChanged("IsVisibleFileBrowser"); } } }
    private bool isVisibleBaseCSP;
    public bool IsVisibleBaseCSP { set { if (isVisibleBaseCSP != value) { isVisibleBaseCSP = value; OnPropertyChanged("IsVisibleBaseCSP"); } } }
    private bool isVisibleBaseCSP4;
    public bool IsVisibleBaseCSP4 { set { if (isVisibleBaseCSP4 != value) { isVisibleBaseCSP4 = value; OnPropertyChanged("IsVisibleBaseCSP4"); } } }
    private bool isVisibleSupportHelper;
    public bool IsVisibleSupportHelper { set { if (isVisibleSupportHelper != value) { isVisibleSupportHelper = value; OnPropertyChanged("IsVisibleSupportHelper"); } } }
    private string appName;
    public string AppName { set { if (appName != value) { appName = value; OnPropertyChanged("AppName"); } } }
    private string appVersion;
    public string AppVersion { set { if (appVersion != value) { appVersion = value; OnPropertyChanged("AppVersion"); } } }
    private bool isElevated;
    public bool IsElevated { set { if (isElevated != value) { isElevated = value; OnPropertyChanged("IsElevated"); } } }

    /// <summary>
    /// Stays null until a binding subscribes. OnPropertyChanged checks for null before invoking.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged = null;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public AppShellViewModel()
    {}
}
