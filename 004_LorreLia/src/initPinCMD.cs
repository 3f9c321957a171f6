/*
 * Handles a PIN initialisation request. It reads the PIN reference, an optional application ID, a
 * display name, the current null PIN value and length bounds from the payload. If a card is
 * present, it selects the application when one is given and passes everything to
 * UIFunctions.doPinInit. The response carries the card status word in hex and "ok" or "failed".
 * Bad parameters and card or dialog failures become error responses.
 */
using System;
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;

namespace LorreLia
{
	public class initPinCMD : CardBrowserCMD
	{
		public initPinCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JArray jaPinStatus = new JArray();
			CardFactory myCardFactory = new CardFactory();

			JObject joDataResult = new JObject();

			string sAID = "";
			string sName = "";
			string sNullPin = "";
			int iMinLen;
			int iMaxLen;
			byte byRefNr = 0x00;
	
			try
			{
				sAID = jHelper.getStringOrEmpty(this.myData["payload"]["aid"]);
				// A missing or unparsable "id" throws here and makes the request a parameter
				// error.
				byRefNr = jHelper.getByte((string)this.myData["payload"]["id"]);
				sName = jHelper.getStringOrDefault(this.myData["payload"]["name"], "PIN");
				// Without "nullpin", a twelve-character default is passed on as the null PIN.
				sNullPin = jHelper.getStringOrDefault(this.myData["payload"]["nullpin"], "000000000000");
				iMinLen = jHelper.getIntOrDefault(this.myData["payload"]["minlen"], 6);
				iMaxLen = jHelper.getIntOrDefault(this.myData["payload"]["maxlen"], 24);
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			try
			{
				// With an empty AID no select is sent. A failed select returns the card's response
				// hex and status word without opening any dialog.
				if (sAID != "")
				{
					CardResponse myCardResp = myCard.SelectApplicationbyAppID(sAID);
					if (!myCardResp.Success)
					{
						return BrowserCmdFactory.constructErrorComm(this.myData, myCardResp.ResponseHexString, myCardResp.SW);
					}
				}

				UIFunctions.LoginReturn ret;
				libCustomUI.Utility.PinRuleReturnValue ruleRet;
				short sw;

				ret = UIFunctions.doPinInit(byRefNr, sName, sNullPin, myCard, iMinLen, iMaxLen, false, "", out ruleRet, out sw);

				// The status word is reported in unpadded hex even when the init failed.
				joDataResult.Add("statusword", sw.ToString("X"));
				if (ret == UIFunctions.LoginReturn.LOGINSUCCESS)
				{
					joDataResult.Add("state", "ok");
				}
				else
				{
					joDataResult.Add("state", "failed");
				}



			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
