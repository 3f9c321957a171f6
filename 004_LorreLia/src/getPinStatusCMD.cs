/*
 * Reports the state of one or more PINs. The payload holds objects, each with an optional "aid"
 * and an "id". Each entry gets its own card transaction, an optional application select and a PIN
 * status query. Results are gathered in order into an array of id, state, retries and statusword
 * objects, which is returned as the response data. The first failure in any entry ends the whole
 * request and no partial array is sent back.
 */
using System;
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using System.Linq;
using libCustomUI;

namespace LorreLia
{
	public class getPinStatusCMD : CardBrowserCMD
	{
		public getPinStatusCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			CardFactory myCardFactory = new CardFactory();
			CardResponse myCardResp = null;

			JArray jaPinStatus = new JArray();

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);


			try
			{
				if (this.myData["payload"].ToString() == null)
					return BrowserCmdFactory.constructErrorParam(this.myData);

				// With no object children, such as an empty array, the request is a parameter
				// error.
				if (this.myData["payload"].Children<JObject>().Count() < 1)
					return BrowserCmdFactory.constructErrorParam(this.myData);

				foreach (var payload in this.myData["payload"].Children<JObject>())
				{
					string sAID = "";
					string sId = "";
					byte byRefNr = 0x00;

					sAID = (string)payload["aid"];
					if (sAID == null)
					{
						sAID = "";
					}

					sId = (string)payload["id"];
					// This parse sits outside the inner try, so a bad "id" reaches the outer catch
					// and is reported as a parameter error, not a communication error.
					byRefNr = jHelper.getByte(sId);

					try
					{
						JObject joPinStatus = new JObject();

						// The transaction is opened for each entry and closed in the finally,
						// which also runs on the early return after a failed select.
						myCard.BeginTransaction();

						if (sAID != "")
						{
							myCardResp = myCard.SelectApplicationbyAppID(sAID);
							// A null select response counts as success, and the status query goes
							// ahead.
							if (myCardResp != null && !myCardResp.Success)
							{
								return BrowserCmdFactory.constructErrorComm(this.myData, "SelectApplicationbyAppID failed", myCardResp.SW);
							}
						}


						PinStatus myPinStatus;
						myPinStatus = myCard.getPinStatus(byRefNr);

						string sState = "ok";
						int iRetries = 0;

						// State mapping: not found gives "unknown", a null PIN gives "nullpin",
						// and locked gives "locked". Only a found, non-null, unlocked PIN reports
						// its RetryCount (for example 3); every other state reports retries 0.
						if (myPinStatus.Found)
						{
							if (myPinStatus.NullPin)
								sState = "nullpin";
							else if (myPinStatus.Locked)
								sState = "locked";
							else
								iRetries = myPinStatus.RetryCount;
						}
						else
						{
							sState = "unknown";
						}

						joPinStatus.Add("id", sId);
						joPinStatus.Add("state", sState);
						joPinStatus.Add("retries", iRetries);
						joPinStatus.Add("statusword", myPinStatus.statusword.ToString("X"));
						jaPinStatus.Add(joPinStatus);
					}
					catch (Exception e)
					{
						return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
					}
					finally
					{
						myCard.EndTransaction();
					}
				}
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, jaPinStatus);
		}
	}
}
