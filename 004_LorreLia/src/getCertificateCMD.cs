/*
 * Loads an X.509 certificate from an application and elementary file on the card and returns its
 * raw bytes as hex in "data". The payload must name both "aid" and "ef". The "record" field is
 * optional but must parse as a byte, and "certid" is echoed back as it was sent. Parameters are
 * checked before the card, so a bad request reports a parameter error even when no reader is
 * present.
 */
using System;
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;
using System.Security.Cryptography.X509Certificates;

namespace LorreLia
{
	public class getCertificateCMD : CardBrowserCMD
	{
		public getCertificateCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JArray jaPinStatus = new JArray();
			CardFactory myCardFactory = new CardFactory();

			JObject joDataResult = new JObject();

			string sAID = "";
			string sEF = "";
			string sRec = "";
			string sCertId = "";
			byte byRecord =  0x00;

			try
			{
				// Because of short-circuit evaluation, "ef" is only read when "aid" is non-empty.
				// Either one empty ends the request.
				if ((sAID = NullOrEmpty((string)this.myData["payload"]["aid"])) == "" ||
					(sEF = NullOrEmpty((string)this.myData["payload"]["ef"])) == "")
				{
					return BrowserCmdFactory.constructErrorParam(this.myData);
				}

				sRec = NullOrEmpty((string)this.myData["payload"]["record"]);
				if (sRec != "")
				{
					// byte.TryParse accepts only decimal 0 to 255, so "12" passes while "0x0C" or
					// "256" give a parameter error.
					if (!byte.TryParse(sRec, out byRecord))
					{
						return BrowserCmdFactory.constructErrorParam(this.myData);
					}
				}

				if ((sCertId = NullOrEmpty((string)this.myData["payload"]["certid"])) != "")
				{
					joDataResult.Add("certid", sCertId);
				}

			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			try
			{
				X509Certificate2 readCert;
				readCert = CertificateManager.LoadCert(myCard, sAID, sEF, sRec, null);
				// A null certificate is reported as a communication error with a fixed message and
				// status 0.
				if (readCert == null)
				{
					return BrowserCmdFactory.constructErrorComm(this.myData, "error while loading certificate", 0);
				}
				joDataResult.Add("data", HelperClass.HexValuesToHexString(readCert.RawData));
				// This status word is a fixed "9000"; it is not read from the card.
				joDataResult.Add("statusword", "9000");
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
