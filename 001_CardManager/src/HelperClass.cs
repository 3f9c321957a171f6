using System.Diagnostics;
using CardManager.Views;
using libSmartCard;
using libSmartCard.Utility;

namespace CardManager;

/// <summary>
/// App-wide helpers for Global: the preferred reader, trace output and the page refresh after a card event.
/// </summary>
public class HelperClass
{
    public static HelperClass Instance { get; } = new HelperClass();

    /// <summary>The saved preferred reader; null (nothing saved) lets the factory take any card.</summary>
    public static string GetDefaultReader() => null;

    /// <summary>Sends the trace lines (Debug/Trace) to stderr, once.</summary>
    public void SetTraceFlags()
    {
        if (!Trace.Listeners.OfType<ConsoleTraceListener>().Any())
            Trace.Listeners.Add(new ConsoleTraceListener(true));
    }

    /// <summary>
    /// A card was inserted or removed (changed): the page shown at currentPath gets Global again, so it reloads
    /// what it shows from the card now present. Runs on the UI dispatcher.
    /// </summary>
    public void HandleSmartCardEvents(object changed, string currentPath)
    {
        Debug.WriteLine("HandleSmartCardEvents " + changed + " at " + currentPath);
        if (Shell.Current?.CurrentPage is BasePage page)
            page.Dispatcher.Dispatch(() => page.GlobalIni = Classes.Global.Instance);
    }

    /// <summary>A registry value (boxed int for a DWORD, else a string), null when absent: Microsoft.Win32.Registry on
    /// Windows, the file-backed stand-in (stubs/Registry) elsewhere. keyPath is the full "HKEY_LOCAL_MACHINE\..." path.</summary>
    public static object GetValueFromRegistry(string keyPath, string valueName)
    {
        keyPath = keyPath.TrimEnd('\\');
        if (OperatingSystem.IsWindows()) return Microsoft.Win32.Registry.GetValue(keyPath, valueName, null);
        return RegistryStandIn.FileRegistry.GetValue(keyPath, valueName);
    }

    /// <summary>Writes an int as DWORD, anything else (bool: "True"/"False") as a string; creates the key.</summary>
    public static void SetValueInRegistry(string keyPath, string valueName, object value)
    {
        keyPath = keyPath.TrimEnd('\\');
        if (OperatingSystem.IsWindows()) Microsoft.Win32.Registry.SetValue(keyPath, valueName, value is int ? value : value.ToString());
        else RegistryStandIn.FileRegistry.SetValue(keyPath, valueName, value);
    }

    /// <summary>Version data of the installed CSP driver files (tscsp4.dll, t7816*.dll); empty when none is installed.</summary>
    public List<FileVersionInfo> GetDriverFileInfo()
    {
        var dir = Environment.GetFolderPath(Environment.SpecialFolder.System);
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(dir)) return new List<FileVersionInfo>();
        return new[] { "tscsp4.dll", "t7816.dll", "t7816d.dll", "t7816t3.dll", "t7816sc.dll" }.Select(f => Path.Combine(dir, f))
            .Where(File.Exists).Select(FileVersionInfo.GetVersionInfo).ToList();
    }

    /// <summary>True when no other container of the card is associated with this container's key.</summary>
    public static bool CheckAssociatedKeyReferenceRemoved(MiniDriverContainerInfo[] containers, int index)
        => !containers.Any(c => c.Index != containers[index].Index && c.Guid != "" && c.AssociatedKey != 0 && c.AssociatedKey == containers[index].SecretId);

    /// <summary>Deletes the container from the card's map file (with its certificate).</summary>
    public static CardResponse DeleteContainer(SmartCard card, MiniDriverContainerInfo container) => card.DeleteContainer(container);
}

