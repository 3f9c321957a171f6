/*
 * Sends one raw command APDU, given as a hex string in "capdu", to the card and returns the
 * response APDU in hex under "rapdu". When the response has at least two bytes, its last two are
 * also returned as "statusword"; for a four-byte response these are the bytes at index 2 and 3.
 */
using System;
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;

namespace LorreLia
{
	public class transmitCMD : CardBrowserCMD
	{
		public transmitCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JObject joData = new JObject();

			string sCAPDU = "";

			try
			{
				sCAPDU = jHelper.getString(this.myData["payload"]["capdu"]);
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			try
			{
				// Errors in converting the hex and errors from the card both reach the catch and
				// are reported as a communication error.
				byte[] resp = myCard.Transmit(HelperClass.HexStringToByte(sCAPDU));

				joData.Add("rapdu", HelperClass.HexValuesToHexString(resp));
				// A response shorter than two bytes has no status word, and then only "rapdu" is
				// sent.
				if (resp.Length >= 2)
				{
					joData.Add("statusword", HelperClass.HexValuesToHexString(resp, resp.Length - 2, 2));
				}

				return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joData);
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}
		}
	}
}
