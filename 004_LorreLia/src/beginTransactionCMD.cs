/*
 * Handles a request to begin a card transaction. With no card it answers with the no-reader error,
 * an exception from BeginTransaction becomes a communication error carrying its message, and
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
	public class beginTransactionCMD : CardBrowserCMD
	{
		public beginTransactionCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);
			try
			{
				myCard.BeginTransaction();
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}
			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS);
		}
	}
}
