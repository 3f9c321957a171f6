/*
 * Handles a PIN change request. It reads the PIN reference, an optional application ID, a display
 * name and length bounds from the payload. If a card is present, it selects the application when
 * one is given and hands the change to UIFunctions.doPinChange. The response carries the card
 * status word in hex and a state of "ok" or "failed". Bad parameters and card or dialog failures
 * come back as error responses instead of data.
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
	public class changePinCMD : CardBrowserCMD
	{
		public changePinCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JArray jaPinStatus = new JArray();
			CardFactory myCardFactory = new CardFactory();
			CardResponse myCardResp = null;

			JObject joDataResult = new JObject();

			string sAID = "";
			string sName = "";
			int iMinLen;
			int iMaxLen;
			byte byRefNr = 0x00;

			try
			{
				sAID = jHelper.getStringOrEmpty(this.myData["payload"]["aid"]);
				// A missing or unparsable "id" throws here and makes the request a parameter
				// error. Without the optional fields, the name, minimum and maximum become "PIN",
				// 6 and 24.
				byRefNr = jHelper.getByte((string)this.myData["payload"]["id"]);
				sName = jHelper.getStringOrDefault(this.myData["payload"]["name"], "PIN");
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
				// With an empty AID no select is sent and the dialog runs straight away.
				if (sAID != "")
				{
					myCardResp = myCard.SelectApplicationbyAppID(sAID);
					if (!myCardResp.Success)
					{
						return BrowserCmdFactory.constructErrorComm(this.myData, myCardResp.ResponseHexString, myCardResp.SW);
					}
				}

				UIFunctions.LoginReturn ret;
				libCustomUI.Utility.PinRuleReturnValue ruleRet;
				short sw;

				ret = UIFunctions.doPinChange(byRefNr, sName, myCard, iMinLen, iMaxLen, false, "", out ruleRet, out sw);

				// The hex status word has no padding and is added whether or not the change
				// succeeded. For example, 0x9000 held in a short prints "9000".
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
