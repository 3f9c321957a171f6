/*
 * Holds the shell's bindable state: the flyout behaviour, one visibility flag per menu entry, the
 * app name and version, and an elevated flag. Each setter stores its value and raises
 * PropertyChanged with the property's name only when the new value differs, so assigning the same
 * value twice notifies once. The constructor sets nothing, so every flag starts false and both
 * strings start null until assigned.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels;

public class AppShellViewModel : INotifyPropertyChanged
{
    private Microsoft.Maui.FlyoutBehavior flyoutMode;
    /// <summary>
    /// Bound views hear of a FlyoutMode change only when the enum value actually differs from the
    /// stored one.
    /// </summary>
    public Microsoft.Maui.FlyoutBehavior FlyoutMode { get => flyoutMode; set { if (flyoutMode != value) { flyoutMode = value; OnPropertyChanged("FlyoutMode"); } } }

    private bool isVisibleHome;
    /// <summary>
    /// Each IsVisible flag below follows the same pattern: it starts false and notifies only on a
    /// real change.
    /// </summary>
    public bool IsVisibleHome { get => isVisibleHome; set { if (isVisibleHome != value) { isVisibleHome = value; OnPropertyChanged("IsVisibleHome"); } } }
    private bool isVisibleSettings;
    public bool IsVisibleSettings { get => isVisibleSettings; set { if (isVisibleSettings != value) { isVisibleSettings = value; OnPropertyChanged("IsVisibleSettings"); } } }
    private bool isVisiblePinHandling;
    public bool IsVisiblePinHandling { get => isVisiblePinHandling; set { if (isVisiblePinHandling != value) { isVisiblePinHandling = value; OnPropertyChanged("IsVisiblePinHandling"); } } }
    private bool isVisiblePersonal;
    public bool IsVisiblePersonal { get => isVisiblePersonal; set { if (isVisiblePersonal != value) { isVisiblePersonal = value; OnPropertyChanged("IsVisiblePersonal"); } } }
    private bool isVisiblePKCS15;
    public bool IsVisiblePKCS15 { get => isVisiblePKCS15; set { if (isVisiblePKCS15 != value) { isVisiblePKCS15 = value; OnPropertyChanged("IsVisiblePKCS15"); } } }
    private bool isVisibleSmartApdu;
    public bool IsVisibleSmartApdu { get => isVisibleSmartApdu; set { if (isVisibleSmartApdu != value) { isVisibleSmartApdu = value; OnPropertyChanged("IsVisibleSmartApdu"); } } }
    private bool isVisibleFileBrowser;
    public bool IsVisibleFileBrowser { get => isVisibleFileBrowser; set { if (isVisibleFileBrowser != value) { isVisibleFileBrowser = value; OnPropertyChanged("IsVisibleFileBrowser"); } } }
    private bool isVisibleBaseCSP;
    public bool IsVisibleBaseCSP { get => isVisibleBaseCSP; set { if (isVisibleBaseCSP != value) { isVisibleBaseCSP = value; OnPropertyChanged("IsVisibleBaseCSP"); } } }
    private bool isVisibleBaseCSP4;
    public bool IsVisibleBaseCSP4 { get => isVisibleBaseCSP4; set { if (isVisibleBaseCSP4 != value) { isVisibleBaseCSP4 = value; OnPropertyChanged("IsVisibleBaseCSP4"); } } }
    private bool isVisibleSupportHelper;
    public bool IsVisibleSupportHelper { get => isVisibleSupportHelper; set { if (isVisibleSupportHelper != value) { isVisibleSupportHelper = value; OnPropertyChanged("IsVisibleSupportHelper"); } } }
    private string appName;
    /// <summary>
    /// Strings compare by value here, so an equal string from another source raises no event, while
    /// null to empty counts as a change.
    /// </summary>
    public string AppName { get => appName; set { if (appName != value) { appName = value; OnPropertyChanged("AppName"); } } }
    private string appVersion;
    public string AppVersion { get => appVersion; set { if (appVersion != value) { appVersion = value; OnPropertyChanged("AppVersion"); } } }
    private bool isElevated;
    /// <summary>
    /// A plain stored flag; nothing in this class derives or checks it.
    /// </summary>
    public bool IsElevated { get => isElevated; set { if (isElevated != value) { isElevated = value; OnPropertyChanged("IsElevated"); } } }

    /// <summary>
    /// With no subscribers, OnPropertyChanged raises nothing.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged = null;

    /// <summary>
    /// Setters pass their names as literals, so a renamed property whose string is left unchanged
    /// would announce the old name and its bindings would stop updating.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Leaves every field at its default: false flags, null strings and the enum's zero value.
    /// </summary>
    public AppShellViewModel()
    {}
}
