using CardManager.Views.Popups;

namespace CardManager;

/// <summary>
/// A message or confirmation popup shown through PageActivityIndicator.ShowActivityIndicator: a title, a text and
/// its buttons. It closes with the tag of the button chosen (OK: okTag, Cancel: cancelTag; a message: null), which
/// the page's indicator hands to the page (TagSelected).
/// </summary>
public class PopupContainer : BasePopup
{
    public PopupContainer(string title, bool active, Tuple<string, string> busyTextAndTag, string hintText, Tuple<string, string> okTextAndTag, string cancelTag)
        : this(title, active, hintText)
    {
        var ok = new Button { Text = okTextAndTag.Item1 };
        ok.Clicked += (s, e) => Close(okTextAndTag.Item2);
        var cancel = new Button { Text = "Cancel" };
        cancel.Clicked += (s, e) => Close(cancelTag);
        Buttons.Clear();
        Buttons.Add(ok);
        Buttons.Add(cancel);
    }

    public PopupContainer(string message) : this(message, false, null) { }

    public PopupContainer(string title, bool active, string text)
    {
        var close = new Button { Text = "OK" };
        close.Clicked += (s, e) => Close();
        Buttons.Add(close);
        Content = new VerticalStackLayout
        {
            new Label { Text = title, FontAttributes = FontAttributes.Bold },
            new Label { Text = text, TextType = TextType.Html, IsVisible = text != null },
            Buttons
        };
    }

    private HorizontalStackLayout Buttons { get; } = new HorizontalStackLayout();
}
