namespace CardManager.Classes;

/// <summary>
/// One row of the hex memory view: a start address, sixteen byte cells and a dump text.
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

	/// <summary>
	/// A row as HexView builds it: hex is the address (padded on the left) followed by 32 characters,
	/// two hex digits per byte (two blanks where a short last row has no byte, so the cell keeps its "-");
	/// ascii is the dump.
	/// </summary>
	public HexViewRow(string hex, string ascii)
	{
		int start = hex.Length - 32;
		_Address = hex.Substring(0, start).Trim();
		string[] c = new string[16];
		for (int i = 0; i < 16; i++)
			c[i] = hex.Substring(start + 2 * i, 2).Trim() is { Length: > 0 } cell ? cell : "-";
		(_ADR0, _ADR1, _ADR2, _ADR3, _ADR4, _ADR5, _ADR6, _ADR7, _ADR8, _ADR9, _ADRA, _ADRB, _ADRC, _ADRD, _ADRE, _ADRF) =
			(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9], c[10], c[11], c[12], c[13], c[14], c[15]);
		_Dump = ascii;
	}
	#region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse HexViewRow
	/// <summary>
	/// Gibt die Startadresse im Quellspeicher für diese Zeile an (16 Bytes hinter der Startadresse der
	/// vorhergehenden Zeile).
	/// </summary>
	public string Address
	{
		get { return this._Address; }
		set { this._Address = value; }
	}

	/// <summary>
	/// C0 to CF fill the cells _ADR0 to _ADRF in order, one cell per byte offset 0x0 to 0xF within
	/// the row.
	/// </summary>
	public string C0
	{
		get { return this._ADR0; }
		set { this._ADR0 = value; }
	}
	public string C1
	{
		get { return this._ADR1; }
		set { this._ADR1 = value; }
	}
	public string C2
	{
		get { return this._ADR2; }
		set { this._ADR2 = value; }
	}
	public string C3
	{
		get { return this._ADR3; }
		set { this._ADR3 = value; }
	}
	public string C4
	{
		get { return this._ADR4; }
		set { this._ADR4 = value; }
	}
	public string C5
	{
		get { return this._ADR5; }
		set { this._ADR5 = value; }
	}
	public string C6
	{
		get { return this._ADR6; }
		set { this._ADR6 = value; }
	}
	public string C7
	{
		get { return this._ADR7; }
		set { this._ADR7 = value; }
	}
	public string C8
	{
		get { return this._ADR8; }
		set { this._ADR8 = value; }
	}
	public string C9
	{
		get { return this._ADR9; }
		set { this._ADR9 = value; }
	}
	public string CA
	{
		get { return this._ADRA; }
		set { this._ADRA = value; }
	}
	public string CB
	{
		get { return this._ADRB; }
		set { this._ADRB = value; }
	}
	public string CC
	{
		get { return this._ADRC; }
		set { this._ADRC = value; }
	}
	public string CD
	{
		get { return this._ADRD; }
		set { this._ADRD = value; }
	}
	public string CE
	{
		get { return this._ADRE; }
		set { this._ADRE = value; }
	}
	public string CF
	{
		get { return this._ADRF; }
		set { this._ADRF = value; }
	}
	/// <summary>
	/// Dump only stores the text it is given; nothing here derives it from the sixteen cells.
	/// </summary>
	public string Dump
	{
		get { return this._Dump; }
		set { this._Dump = value; }
	}
	#endregion
}
