namespace CardManager;

/// <summary>
/// State of the app's user session: the route of the page shown (set by AppShell.OnNavigated).
/// </summary>
public class Client
{
    public static Client Instance { get; } = new Client();

    public string CurrentPathOnPage { get; set; }

    /// <summary>The PIN of the session (Active: verified), shown with the confirmation popups (PopupContainer).</summary>
    public PinState ActivePin { get; } = new PinState();

    public class PinState { public bool Active { get; set; } }

    /// <summary>The card's CSP application: its DF (FID in the MF).</summary>
    public static class DefaultPinHelper
    {
        public static byte[] AdfByteArray => libSmartCard.SmartCard.CspApplicationFID;
    }
}
