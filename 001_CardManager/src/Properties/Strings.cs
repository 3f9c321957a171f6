/*
 * Serves each CSP page string as a static property named after its resource key. Every getter asks
 * LocalizedResources for that key in the current resource culture. When the lookup returns null,
 * the getter returns the key itself.
 */
using System.Runtime.CompilerServices;
using CardManager.Resources.Localization;

namespace CardManager.Properties;

/// <summary>The strings of the CSP pages, from the app's resources (LocalizedResources) in the UI culture.</summary>
public static class Strings
{
    /// <summary>
    /// CallerMemberName fills key with the calling property's name, so str_Loading looks up
    /// "str_Loading". A new string needs only a property named after its resource key.
    /// </summary>
    private static string Get([CallerMemberName] string key = null) => LocalizedResources.ResourceManager.GetString(key, LocalizedResources.Culture) ?? key;

    public static string str_CardCFSectionPinPad => Get();
    public static string str_CardCFSectionKeyGen => Get();
    public static string str_CardCFSectionLogLevel => Get();
    public static string str_CardCFSectionTCOSCache => Get();
    public static string str_CardCFSectionCache => Get();
    public static string str_CardCFSectionPinCache => Get();
    public static string tcos_driver => Get();
    public static string str_MissingCSP => Get();
    public static string str_NextBackup => Get();
    public static string str_Loading => Get();
    public static string str_ContainerAndSettings => Get();
    public static string str_FirmwareBackupHintCSP4 => Get();
    public static string str_FileSystem => Get();
    public static string str_Container => Get();
    public static string str_successfullyDeleted => Get();
    public static string str_TheSpecifiedKeyReferenced => Get();
    public static string str_CannotDeleteContainer => Get();
}
