using System.ComponentModel;
using System.Globalization;

namespace CardManager;

/// <summary>
/// Shared source for localized strings. Bindings whose source is Instance are re-read whenever
/// SetCulture raises PropertyChanged.
/// </summary>
public class LocalizationResourceManager : INotifyPropertyChanged
{
    /// <summary>
    /// Created when the type is first used, so the default culture below is in place before any
    /// lookup through Instance.
    /// </summary>
    private static readonly LocalizationResourceManager mResMgr = new LocalizationResourceManager();

    private PropertyChangedEventHandler mPCEH;

    /// <summary>
    /// Singleton LocalizationResourceManager
    /// </summary>
    public static LocalizationResourceManager Instance => mResMgr;

    /// <summary>
    /// Add a translation within the XAML file otherwise this won't work!
    /// Use this in the app for translating any key using:
    /// localization:Translate resourceKey
    /// or any other place as well.
    /// </summary>
    /// <param name="resourceKey">The key to be translated (ID of the resource)</param>
    public object this[string resourceKey] =>
        CardManager.Resources.Localization.LocalizedResources.ResourceManager.GetString(resourceKey);

    /// <summary>
    /// Default constructor.
    /// </summary>
    private LocalizationResourceManager()
    {
        // No handler can be attached while the constructor runs, so the SetCulture call below
        // raises nothing.
        mPCEH = null;
        // Set the app current culture (European English as default)
        SetCulture(new CultureInfo("en-EN"));
    }

    /// <summary>
    /// Event which signals a change of the current culture.
    /// </summary>
    /// <param name="add">Add callback function</param>
    /// <param name="remove">Remove callback function</param>
    public event PropertyChangedEventHandler PropertyChanged
    {
        // The event stores its handlers in mPCEH directly, so SetCulture can invoke them without
        // another backing field.
        add => mPCEH += value;
        remove => mPCEH -= value;
    }

    //===========================================================================================
    #region -  Public Funtions -
    /// <summary>
    /// Sets a given culture.
    /// </summary>
    /// <param name="culture">The culture to be set</param>
    public void SetCulture(CultureInfo culture)
    {
        // The resource class culture, the current UI culture and the default for new threads are
        // all set. Lookups then return the same language whichever thread makes them.
        CardManager.Resources.Localization.LocalizedResources.Culture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        // An empty property name means every property changed. This makes bindings on the indexer
        // fetch their strings again. The culture is set above first, so they read the new
        // language.
        mPCEH?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
    #endregion PUBLIC ==========================================================================
}
