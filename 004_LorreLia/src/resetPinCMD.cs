/*
 * Handles a PIN reset in one of two modes chosen by "soloreset". The solo path gives
 * doPinResetSolo only the target PIN's name and length bounds. The other path also gives
 * doPinReset the reset PIN's name and bounds, which default to "Reset - PIN", 8 and 24. The
 * response carries the hex status word and "ok" or "failed", and bad parameters or failures become
 * error responses.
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
	public class resetPinCMD : CardBrowserCMD
	{
		public resetPinCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JArray jaPinStatus = new JArray();
			CardFactory myCardFactory = new CardFactory();

			JObject joDataResult = new JObject();

			string sAID = "";
			string sName = "";
			string sNameReset = "";
			int iMinLen;
			int iMaxLen;
			int iMinLenReset;
			int iMaxLenReset;
			byte byRefNr = 0x00;
			bool soloReset = false;

			try
			{
				// Every payload read shares one try, so any bad field, such as a missing or
				// unparsable "id", turns the whole request into a parameter error.
				soloReset = jHelper.getBoolOrFalse(this.myData["payload"]["soloreset"]);
				sAID = jHelper.getStringOrEmpty(this.myData["payload"]["aid"]);
				byRefNr = jHelper.getByte((string)this.myData["payload"]["id"]);
				sName = jHelper.getStringOrDefault(this.myData["payload"]["name"], "PIN");
				sNameReset = jHelper.getStringOrDefault(this.myData["payload"]["namereset"], "Reset - PIN");
				iMinLen = jHelper.getIntOrDefault(this.myData["payload"]["minlen"], 6);
				iMaxLen = jHelper.getIntOrDefault(this.myData["payload"]["maxlen"], 24);
				iMinLenReset = jHelper.getIntOrDefault(this.myData["payload"]["minlenreset"], 8);
				iMaxLenReset = jHelper.getIntOrDefault(this.myData["payload"]["maxlenreset"], 24);

			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			try
			{
				// As in verify and change, a failed select stops before any dialog.
				if (sAID != "" && !soloReset)
				{
					CardResponse myCardResp = myCard.SelectApplicationbyAppID(sAID);
					if (!myCardResp.Success)
					{
						return BrowserCmdFactory.constructErrorComm(this.myData, myCardResp.ResponseHexString, myCardResp.SW);
					}
				}
				// This lookup runs only for an empty sName on a SmartCard_ISO7816. It still passes
				// sAID in solo mode, where no select was sent.
				if (sName == "" && myCard is SmartCard_ISO7816)
				{
					sName = ((SmartCard_ISO7816)myCard).getPinName(myCard.getCardNumber(), sAID);
				}


				UIFunctions.LoginReturn ret;
				// ruleRet and sw are passed by ref, so they start initialised to an Ok rule result
				// and a status of 0. If the routine leaves sw unchanged, "0" is reported.
				libCustomUI.Utility.PinRuleReturnValue ruleRet = new libCustomUI.Utility.PinRuleReturnValue(null, libCustomUI.Utility.PinVerifyReturn.Ok);
				short sw = new short();

				if (soloReset)
				{
					ret = UIFunctions.doPinResetSolo(byRefNr, sName, myCard, iMinLen, iMaxLen, false, "", false, ref ruleRet, ref sw);
				}
				else
				{
					// The argument order differs from the solo call: the reset PIN's bounds come
					// first, then the target PIN's bounds.
					ret = UIFunctions.doPinReset(byRefNr, sName, sNameReset, myCard, iMinLenReset, iMaxLenReset, iMinLen, iMaxLen, false, "", false, ref ruleRet, ref sw);
				}

				// The status word is added as unpadded hex before the state, for success and
				// failure alike.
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
