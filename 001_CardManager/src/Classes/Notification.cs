using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace CardManager.Classes;

/// <summary>
/// A user notification made of formatted text, a dismiss flag, a type and the two colours chosen
/// from that type.
/// </summary>
public class Notification
{
    #region Attribute der Klasse Notification
    /// <summary>
    /// Text für den Benutzer.
    /// </summary>
    private FormattedString _Message;

    /// <summary>
    /// Zusätzlicher Text.
    /// </summary>
    private FormattedString _AdditionalText;


    /// <summary>
    /// Flag, ob dieser Text ausgeblendet werden kann.
    /// </summary>
    private bool _CanBeDismissed;

	/// <summary>
	/// Typ der Benachrichtigung (für die Darstellung).
	/// </summary>
	private NotificationType _Type;

	#endregion


	#region Öffentliche Methoden der Klasse Notification
	/// <summary>
	/// Konstruktor.
	/// </summary>
	/// <param name="message">Text für den Benutzer.</param>
	/// <param name="canBeDismissed">Text kann ausgeblendet werden.</param>
	/// <param name="type">Typ der Benachrichtigung (für die Darstellung).</param>
	public Notification(Object message, bool canBeDismissed, NotificationType type, Object additionalText = null)
    {
        // A FormattedString keeps its own spans; any other object becomes one plain span. A null
        // message throws here.
        if (message is FormattedString)
        {
            this._Message = message as FormattedString;
        }
        else
        {
            this._Message = new FormattedString { Spans = { new Span { Text = message.ToString() } } };
        }

        // Unlike the message, a null additional text is allowed; it becomes a single span whose
        // text is null.
        if (additionalText is FormattedString)
        {
            this._AdditionalText = additionalText as FormattedString;
        }
        else
        {
            this._AdditionalText = new FormattedString { Spans = { new Span { Text = additionalText?.ToString() } } };
        }

        this._CanBeDismissed = canBeDismissed;
		this._Type = type;
		// The foreground colour comes from NotificationColor, while the background colour comes
		// from the switch below, so the two are chosen in separate places.
		this.Color = NotificationColor.GetColor(type);

		switch (type)
		{
			case NotificationType.Info: BackgroundColor = Color.FromArgb("#00acee"); break;
			case NotificationType.Fail: BackgroundColor = Color.FromArgb("#f75737"); break;
			case NotificationType.Warning: BackgroundColor = Color.FromArgb("#f1f164"); break;
			case NotificationType.Success: BackgroundColor = Color.FromArgb("#28a745"); break;
			// Any type not listed above falls back to RGB 23, 162, 184, which is "#17a2b8" in hex.
			default: BackgroundColor = Color.FromRgb(23, 162, 184); break;
		}
    }
    #endregion


    #region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse Notification
    /// <summary>
    /// These setters replace the values set in the constructor. Setting Type later updates neither
    /// Color nor BackgroundColor.
    /// </summary>
    public FormattedString Message
    {
        get { return this._Message; }
        set { this._Message = value; }
    }
    public FormattedString AdditionalText
    {
        get { return this._AdditionalText; }
        set { this._AdditionalText = value; }
    }

    public bool CanBeDismissed
    {
        get { return this._CanBeDismissed; }
        set { this._CanBeDismissed = value; }
    }

    public NotificationType Type
    {
        get { return this._Type; }
        set { this._Type = value; }
    }
    /// <summary>
    /// Color and BackgroundColor can be read only inside this class.
    /// </summary>
    public Color Color
    {
        get;
        set;
    }
    public Color BackgroundColor
    {
        get;
        set;
    }

    /// <summary>An empty, hidden notification.</summary>
    public Notification() : this("", true, NotificationType.Info) { IsHidden = true; }

    public bool IsHidden { get; set; }

    /// <summary>The UI elements the notification is shown in (NotificationView).</summary>
    public Border Border { get; private set; }
    public Button ButtonElement { get; private set; }
    public Label Notification1Label { get; private set; }
    public Label Notification2Label { get; private set; }
    public Notification SetBorder(Border b) { Border = b; return this; }
    public Notification SetButtonElement(Button b) { ButtonElement = b; return this; }
    public Notification SetNotification1Label(Label l) { Notification1Label = l; return this; }
    public Notification SetNotification2Label(Label l) { Notification2Label = l; return this; }


    #endregion


}

/// <summary>
/// Text colour of a notification by its type: dark on the light warning background, white on the others.
/// </summary>
public static class NotificationColor
{
    public static Color GetColor(NotificationType type) => type == NotificationType.Warning ? Colors.Black : Colors.White;
}
