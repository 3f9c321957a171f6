using libSmartCard;

namespace CardManager.Classes;

/// <summary>
/// Holds version data for the application, the card, TCOS and the library, together with user
/// settings and static platform checks.
/// </summary>
public class VersionInformation
{
	#region Private Attributes
	/// <summary>
	/// Typ der Implementierung.
	/// </summary>
	private VersionType _VersionType;

	/// <summary>
	/// Name der Karte.
	/// </summary>
	private string _VersionName;

	/// <summary>
	/// Gesamte Versionsinformation der Applikation.
	/// </summary>
	private string _VersionString;

	/// <summary>
	/// Hauptversionsnummer.
	/// </summary>
	private int _MajorVersion;

	/// <summary>
	/// Nebenversionsnummer.
	/// </summary>
	private int _MinorVersion;

	/// <summary>
	/// HauptversionsNummer TCOS.
	/// </summary>
	private int _TcosMajorVersion;

	// <summary>
	/// NebenversionsNummer TCOS.
	/// </summary>
	private int _TcosMinorVersion;


	// <summary>
	/// Hauptversionsnummer Library.
	/// </summary>
	private int _LibMajorVersion;

	// <summary>
	/// Nebenversionsnummer Library.
	/// </summary>
	private int _LibMinorVersion;


	/// <summary>
	/// Liste mit Applikationen.
	/// </summary>
	public System.Collections.Generic.List<Applications> Applications;

	/// <summary>
	/// Pfad zur Konfiguration.
	/// </summary>
	private String _PathToConfig;

	/// <summary>
	/// Pfad zur Dokumentation.
	/// </summary>
	private String _PathToDocumentation;

	private bool _UseAccessControl;

	private bool _ExtendedView;

	private bool _IsElevated;

	private bool _UseElevated;

	#endregion


	#region Public Methods
	/// <summary>
	/// Konstruktor.
	/// </summary>
	/// <param name="name">Name der Karte.</param>
	/// <param name="major">Hauptversionsnummer.</param>
	/// <param name="minor">Nebenversionsnummer.</param>
	public VersionInformation(string name, int major, int minor)
	{
		this._VersionName = name;
		this._MajorVersion = major;
		this._MinorVersion = minor;
	}
	
	/// <summary>
	/// Version of the card: its type text from the ATR ("NAME major.minor") gives name, IccType and the
	/// version numbers; the card name stands for the manufacturer.
	/// </summary>
	public VersionInformation(SmartCard card)
	{
		this._IccType = card.getCardType() ?? "";
		string[] parts = this._IccType.Split(' ');
		this._VersionName = this._Manufacturer = parts[0];
		string[] version = parts[parts.Length - 1].Split('.');
		this._MajorVersion = card.getMajorVersion();
		this._MinorVersion = version.Length > 1 && int.TryParse(version[1], out int minor) ? minor : 0;
	}

	private string _IccType;
	private string _Manufacturer;

	/// <summary>
	/// Card type text, e.g. "TCOS 3.0".
	/// </summary>
	public string IccType
	{
		get { return this._IccType; }
	}

	/// <summary>
	/// Maker of the card (registry sub-key of its driver settings); empty when unknown.
	/// </summary>
	public string Manufacturer
	{
		get { return this._Manufacturer; }
	}

	/// <summary>
	/// Kopiert die Einstellungen von einer Version in die andere Version.
	/// </summary>
	/// <param name="oldSettings">Quellversion.</param>
	public void CopySettings(VersionInformation oldSettings)
	{
		// Only the settings flags are copied; UsePinPad, OnlineCertCheck, ExtendedLength and OnlyMSCPCerts are kept in the
		// settings file (Global.AppGlobalSettings). Name, version numbers, paths and Applications stay as they are.
		// A null oldSettings throws.
		this._UseAccessControl = oldSettings._UseAccessControl;
		this._ExtendedView = oldSettings._ExtendedView;
		this._IsElevated = oldSettings._IsElevated;
		this._UseElevated = oldSettings._UseElevated;
	}
	#endregion


	#region Setter-/Getter-Methoden der dazu passenden privaten Attribute der Klasse VersionInformation
	/// <summary>
	/// Setze den Typ der Version.
	/// </summary>
	public VersionType Versiontype
	{
		set { this._VersionType = value; }
	}

	/// <summary>
	/// Hole den Namen der Version.
	/// </summary>
	public string VersionName
	{
		get { return this._VersionName; }
	}

	/// <summary>
	/// Setze den Versionsnahmen der Version.
	/// </summary>
	public string VersionString
	{
		set { this._VersionString = value; }
	}

	/// <summary>
	/// Hole die Hauptversionsnummer der Version.
	/// </summary>
	public int MajorVersion
	{
		get { return this._MajorVersion; }
	}

	/// <summary>
	/// Hole die Nebenversionsnummer der Version.
	/// </summary>
	public int MinorVersion
	{
		get { return this._MinorVersion; }
	}

	/// <summary>
	/// Setze die Hauptversionsnummer der TCOS-Applikation auf der Smartcard.
	/// </summary>
	public int TcosMajorVersion
	{
		set { this._TcosMajorVersion = value; }
	}

	/// <summary>
	/// Setze die Nebenversionsnummer der TCOS-Applikation auf der Smartcard.
	/// </summary>
	public int TcosMinorVersion
	{
		set { this._TcosMinorVersion = value; }
	}

	public int LibMajorVersion
	{
		set { this._LibMajorVersion = value; }
	}

	public int LibMinorVersion
	{
		set { this._LibMinorVersion = value; }

	}
	/// <summary>
	/// Always false; no field affects it.
	/// </summary>
	public bool IsECC
	{
		get { return false; }
	}
	/// <summary>
	/// Setze den Pfad zur Konfiguration.
	/// </summary>
	public String PathToConfig
	{
		set { this._PathToConfig = value; }
	}

	/// <summary>
	/// Setze den Pfad zur Dokumentation.
	/// </summary>
	public String PathToDocumentation
	{
		set { this._PathToDocumentation = value; }
	}


	/// <summary>
	/// Holt die derzeit benutze LauffähigkeitsPlattform des Systems.
	/// </summary>
	public static int PlatformID
	{
		// This is the numeric value of System.PlatformID, for example Win32NT = 2 and Unix = 4.
		get { return (int)Environment.OSVersion.Platform; }
	}

	/// <summary>
	/// Holt die derzeit benutze Separator der aktuellen PlattformEnviroment .
	/// </summary>
	public static String Separator
	{
		// Checks whether the working directory starts with "/", as Unix paths do. An empty
		// CurrentDirectory would make Substring throw.
		get { return Environment.CurrentDirectory.Substring(0, 1) == "/" ? "/" : "\\"; }
	}

	/// <summary>
	/// Holt die derzeit benutze Laufähigkeitsplattform des Systems.
	/// </summary>
	public static string Platform
	{
		get { return (Environment.OSVersion.Platform.ToString()); }
	}

	/// <summary>
	/// Prüft ob das Systems unter der Plattform ist.
	/// </summary>
	public static bool Unix
	{
		// Value 4 is PlatformID.Unix. In .NET 8 macOS also reports Unix here, so this is true on
		// both Linux and macOS.
		get { return PlatformID == 4 ? true : false; }
	}

	/// <summary>
	/// Prüft ob das Systems unter der Plattform ist.
	/// </summary>
	public static bool Win32
	{
		// Value 2 is PlatformID.Win32NT. The other Windows IDs 0, 1 and 3 give false.
		get { return PlatformID == 2 ? true : false; }
	}

	public bool UseAccessControl
	{
		set { this._UseAccessControl = value; }
	}

	public bool UsePinPad
	{
		set { Global.AppGlobalSettings.UsePinPad = value; }
	}

	public bool OnlineCertCheck
	{
		set { Global.AppGlobalSettings.OnlineCertCheck = value; }
	}

	public bool ExtendedView
	{
		set { this._ExtendedView = value; }

	}
	public bool IsElevated
	{
		set { this._IsElevated = value; }
	}

	public bool UseElevated
	{
		set { this._UseElevated = value; }
	}


	public bool ExtendedLength
	{
		set { Global.AppGlobalSettings.ExtendedLength = value; }
	}

	public bool OnlyMSCPCerts
	{
		set { Global.AppGlobalSettings.OnlyMSCPCerts = value; }
	}
	#endregion

}
