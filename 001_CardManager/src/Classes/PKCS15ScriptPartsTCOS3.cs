namespace CardManager.Classes;

/// <summary>
/// Empty placeholder with only a constructor and no members.
/// </summary>
public class PKCS15ScriptPartsTCOS3
{
	/// <summary>
	/// Konstruktor.
	/// </summary>
	public PKCS15ScriptPartsTCOS3()
	{

	}

	
}
