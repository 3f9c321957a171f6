using System.Diagnostics;
using CardManager.Views;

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
}
