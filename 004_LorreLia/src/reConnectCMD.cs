/*
 * Asks the card to reconnect and returns whatever Reconnect reports. With no card it gives the
 * no-reader error. An exception during the reconnect becomes a communication error carrying its
 * message, and no "result" is sent.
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
	public class reConnectCMD : CardBrowserCMD
	{
		public reConnectCMD(JObject RequestData) : base(RequestData)
		{
		}

		/// <summary>
		/// The reconnect result goes back as "result".
		/// </summary>
		public override JObject proceed(SmartCard myCard)
		{
			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			JObject joDataResult = new JObject();
			try
			{
				joDataResult.Add("result", myCard.Reconnect());
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
