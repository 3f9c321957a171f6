namespace CardManager.Classes;

/// <summary>
/// One row of the hex memory view: a start address, sixteen byte cells and a dump text. All members
/// are write-only, so values can be set but not read back through this class.
/// </summary>
public class HexViewRow
{
	#region Privater Datenspeicher der Klasse HexViewRow

	/// <summary>
	/// Adresse im Speicher.
	/// </summary>
	private string _Address = String.Empty;

	/// <summary>
	/// Every cell starts as "-", so a cell that is never set shows a dash instead of an empty
	/// field.
	/// </summary>
	private string _ADR0 = "-";
	private string _ADR1 = "-";
	private string _ADR2 = "-";
	private string _ADR3 = "-";
	private string _ADR4 = "-";
	private string _ADR5 = "-";
	private string _ADR6 = "-";
	private string _ADR7 = "-";
	private string _ADR8 = "-";
	private string _ADR9 = "-";
	private string _ADRA = "-";
	private string _ADRB = "-";
	private string _ADRC = "-";
	private string _ADRD = "-";
	private string _ADRE = "-";
	private string _ADRF = "-";

	/// <summary>
	/// Daten im Hex-Format.
	/// </summary>
	private string _Dump = String.Empty;
	#endregion
	#region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse HexViewRow
	/// <summary>
	/// Gibt die Startadresse im Quellspeicher für diese Zeile an (16 Bytes hinter der Startadresse der
	/// vorhergehenden Zeile).
	/// </summary>
	public string Address
	{
		set { this._Address = value; }
	}

	/// <summary>
	/// C0 to CF fill the cells _ADR0 to _ADRF in order, one cell per byte offset 0x0 to 0xF within
	/// the row.
	/// </summary>
	public string C0
	{
		set { this._ADR0 = value; }
	}
	public string C1
	{
		set { this._ADR1 = value; }
	}
	public string C2
	{
		set { this._ADR2 = value; }
	}
	public string C3
	{
		set { this._ADR3 = value; }
	}
	public string C4
	{
		set { this._ADR4 = value; }
	}
	public string C5
	{
		set { this._ADR5 = value; }
	}
	public string C6
	{
		set { this._ADR6 = value; }
	}
	public string C7
	{
		set { this._ADR7 = value; }
	}
	public string C8
	{
		set { this._ADR8 = value; }
	}
	public string C9
	{
		set { this._ADR9 = value; }
	}
	public string CA
	{
		set { this._ADRA = value; }
	}
	public string CB
	{
		set { this._ADRB = value; }
	}
	public string CC
	{
		set { this._ADRC = value; }
	}
	public string CD
	{
		set { this._ADRD = value; }
	}
	public string CE
	{
		set { this._ADRE = value; }
	}
	public string CF
	{
		set { this._ADRF = value; }
	}
	/// <summary>
	/// Dump only stores the text it is given; nothing here derives it from the sixteen cells.
	/// </summary>
	public string Dump
	{
		set { this._Dump = value; }
	}
	#endregion
}
