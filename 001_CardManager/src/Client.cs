namespace CardManager;

/// <summary>
/// State of the app's user session: the route of the page shown (set by AppShell.OnNavigated).
/// </summary>
public class Client
{
    public static Client Instance { get; } = new Client();

    public string CurrentPathOnPage { get; set; }
}
