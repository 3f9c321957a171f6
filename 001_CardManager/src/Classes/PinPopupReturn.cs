using CardManager.Resources.Languages;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using libSmartCard.Utility;

namespace CardManager.Classes;

/// <summary>
/// Result of the PIN dialog: the login outcome, the PIN rule check and a message. All members are
/// write-only.
/// </summary>
public class PinPopupReturn
{
	#region Privater Datenspeicher der Klasse PinPopupReturn

	private LoginReturn _Login;
	

	private PinRuleReturnValue _Rule;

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
	public PinRuleReturnValue Rule
	{
		set { this._Rule = value; }

	}
	public String Message
	{
		set { this._Message = value; }
	}
	#endregion
}
