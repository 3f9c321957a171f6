namespace CardManager.Classes;

/// <summary>
/// Empty placeholder with only a constructor and no members.
/// </summary>
public class PKCS15ScriptPartsTCOS4
{
	/// <summary>
	/// Konstruktor.
	/// </summary>
	public PKCS15ScriptPartsTCOS4()
	{
	}
}
