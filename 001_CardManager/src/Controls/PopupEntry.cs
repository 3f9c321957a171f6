using CardManager.Views.Popups;

namespace CardManager.Controls;

/// <summary>
/// The entry of the PIN and key popups: Entry() commits its input, telling its popup whether OK was pressed with it
/// filled (DialogResult Ok) or empty (Cancel).
/// </summary>
public class PopupEntry : Entry
{
    public bool AlwaysShowBorder { get; set; }

    public void Entry()
    {
        Element p = Parent;
        while (p != null && p is not BasePopup) p = p.Parent;
        if (p is BasePopup popup) popup.DialogResult = string.IsNullOrEmpty(Text) ? Results.Cancel : Results.Ok;
    }
}

/// <summary>
/// The pad popups' part: the PIN is typed on the reader's pad, so it shows a prompt and an OK button; PinDefault and
/// RePinDefault hold what an on-screen pad would have collected.
/// </summary>
public class PinPadView : ContentView
{
    public Button OkButton { get; } = new() { Text = "OK" };
    public List<char> PinDefault { get; set; } = new();
    public List<char> RePinDefault { get; set; } = new();

    public PinPadView()
    {
        Content = new VerticalStackLayout { Children = { new Label { Text = "Enter the PIN on the reader's PIN pad." }, OkButton } };
    }
}
