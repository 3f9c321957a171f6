using CardManager.Classes;

namespace CardManager;

/// <summary>
/// The banner a page shows its notifications in (the other part: NotificationView.Notification.cs): a border with the
/// message, the additional text and a dismiss button, hidden until a notification is shown.
/// </summary>
public partial class NotificationView : ContentView
{
    private readonly Border border = new() { IsVisible = false };
    private readonly Label label1 = new(), label2 = new();
    private readonly Button button = new() { Text = "X" };

    public NotificationView()
    {
        button.Clicked += DismissNotification_Clicked;
        border.Content = new HorizontalStackLayout { new VerticalStackLayout { label1, label2 }, button };
        Content = border;
        UiElement = border;
        UiElementButton = button;
        UiElementLabel = label1;
        UiElementLabel2 = label2;
    }

    /// <summary>Shows the message as a notification of this kind.</summary>
    public void DisplayNotification(string message, NotificationType kind) => Show(new Notification(message, true, kind));

    /// <summary>The message shown, null while hidden.</summary>
    public string Text => border.IsVisible ? label1.Text : null;

    private void UpdateUiElement()
    {
        if (label1 == null) return; // the setters in the constructor's initialisers run before the fields are set
        border.IsVisible = !notification.IsHidden;
        border.BackgroundColor = notification.BackgroundColor;
        label1.Text = string.Concat(notification.Message?.Spans.Select(x => x.Text) ?? []);
        label2.Text = string.Concat(notification.AdditionalText?.Spans.Select(x => x.Text) ?? []);
        label1.TextColor = label2.TextColor = notification.Color;
        button.IsVisible = notification.CanBeDismissed;
    }
}
