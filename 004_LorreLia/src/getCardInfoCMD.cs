/*
 * Answers a card info request with the card type, card number and ATR string under "name",
 * "cardNumber" and "atr". With no card it gives the no-reader error. Any exception during the
 * three reads drops the partly filled result and returns a communication error carrying the
 * exception message.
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
	public class getCardInfoCMD : CardBrowserCMD
	{
		public getCardInfoCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JObject joDataResult = new JObject();

			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);

			try
			{
				joDataResult.Add("name", myCard.getCardType());
				joDataResult.Add("cardNumber", myCard.getCardNumber());
				joDataResult.Add("atr", myCard.getATRAsString());
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
