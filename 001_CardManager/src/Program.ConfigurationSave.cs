namespace CardManager;

public partial class Program
{
    /// <summary>Writes the app's settings to its settings file (Global.AppGlobalSettings).</summary>
    public static void ConfigurationSave() => Classes.Global.AppGlobalSettings.Save();
}
