namespace CardManager.Classes;

/// <summary>
/// Result of the PIN dialog: how it was closed and what was entered; also the login outcome and a message.
/// </summary>
public class PinPopupReturn
{
	public PopupResult Result { get; set; }
	public string InputValue { get; set; }

	#region Privater Datenspeicher der Klasse PinPopupReturn

	private LoginReturn _Login;

	/// <summary>
	/// Nachricht.
	/// </summary>
	private String _Message;
	#endregion

	#region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse PinPopupReturn



	public LoginReturn Login
	{
		set { this._Login = value; }

	}
	public String Message
	{
		set { this._Message = value; }
	}
	#endregion
}

/// <summary>How a PIN popup was closed.</summary>
public enum PopupResult { Ok, Cancel, Help }
