/*
 * Handles a request to end a card transaction. With no card it answers with the no-reader error,
 * an exception from EndTransaction becomes a communication error carrying its message, and
 * otherwise it sends a plain success response.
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
	public class endTransactionCMD : CardBrowserCMD
	{
		public endTransactionCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);
			try
			{
				myCard.EndTransaction();
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}
			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS);
		}
	}
}
