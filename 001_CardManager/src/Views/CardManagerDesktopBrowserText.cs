namespace CardManager.Views;

/// <summary>
/// The text panel of the desktop Home page (BrowserTextHistory); MainPage only creates it, nothing more is needed of it.
/// </summary>
public class CardManagerDesktopBrowserText
{
}
