/*
 * Holds a success flag and a message, each set through a setter-only property. Until they are set,
 * Success is false and Message is null.
 */
namespace CardManager.Classes;

public class ResetMscpPopupReturn
{
	#region Privater Datenspeicher der Klasse ResetMscpPopupReturn

	private bool _Success;

	/// <summary>
	/// Nachricht.
	/// </summary>
	private string _Message;
	#endregion

	#region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse ResetMscpPopupReturn

	public bool Success
	{
		set { this._Success = value; }
	}

	/// <summary>
	/// Nachricht für den Benutzer.
	/// </summary>
	public string Message
	{
		set { this._Message = value; }
	}
	#endregion
}
