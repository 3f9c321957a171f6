using System.Globalization;
using CardManager.Classes;

namespace CardManager.ViewModels;

/// <summary>
/// What the Settings page shows: the languages of the picker and the stored settings (Global.AppGlobalSettings);
/// the page's handlers write the changes.
/// </summary>
public class SettingsViewModel
{
    /// <summary>Culture names the picker offers, in its order (the neutral resources are English).</summary>
    public static IList<string> ValidLanguages { get; } = new[] { "en-GB", "de-DE" };

    public IList<string> Languages => ValidLanguages.Select(l => new CultureInfo(l).NativeName).ToList();
    public int SelectedLanguageIndex => ValidLanguages.IndexOf(Global.AppGlobalSettings.Language);
    public bool LockMenu => Global.AppGlobalSettings.LockMenu;
    public bool UsePinPad => Global.AppGlobalSettings.UsePinPad;
    public bool UseExtendedLength => Global.AppGlobalSettings.ExtendedLength;
    public bool OnlyValidMSCPEntries => Global.AppGlobalSettings.OnlyMSCPCerts;
    public bool OnlineCheck => Global.AppGlobalSettings.OnlineCertCheck;
}
