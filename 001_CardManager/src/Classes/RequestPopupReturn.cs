/*
 * Holds three values a caller sets: an X509Certificate2, a byte array named Csr and an IsPem flag,
 * each through a setter-only property.
 */
using System.Security.Cryptography.X509Certificates;

namespace CardManager.Classes;

public class RequestPopupReturn
{
	#region Privater Datenspeicher der Klasse RequestPopupReturn

	private X509Certificate2 _Cert;

	private byte[] _csr;

	private bool _isPem;
	#endregion

	#region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse RequestPopupReturn

	public X509Certificate2 Cert
	{
		set { this._Cert = value; }
	}

	public byte[] Csr
	{
		// Stores the array reference as given.
		set { this._csr = value; }
	}

	public bool IsPem
	{
		set { this._isPem = value; }
	}


	#endregion
}
