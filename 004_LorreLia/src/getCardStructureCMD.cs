/*
 * Returns the card's file tree as Base64-encoded XML. After the "fileContent" flag is parsed, a
 * CardParser walks the card from the directory node "3F00" into an XmlDocument. The outer XML of
 * the resulting node is encoded into "data".
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using libSmartCard;
using TCOS_CardManager;
using System.Xml;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;

namespace LorreLia
{
	public class getCardStructureCMD : CardBrowserCMD
	{
		public getCardStructureCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			libSmartCard.CardFactory myCardFactory = new libSmartCard.CardFactory();
			// The reader check runs before the flag is parsed, so a missing card is reported even
			// when the flag is also bad.
			if (myCard == null)
				return BrowserCmdFactory.constructErrorNoReader(this.myData);
			bool fileContent;
			try
			{
				// A missing or non-"true"/"false" value is a parameter error.
				fileContent = Boolean.Parse((string)this.myData["payload"]["fileContent"]);
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorParam(this.myData);
			}
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode cardContent;
			try
			{
				// An error anywhere in the walk ends the request with a communication error. No
				// partial tree is returned.
				cardContent = new CardParser(myCard, fileContent).getDirectoryNode("3F00", xmlDoc, new List<string>());
			}
			catch (Exception e)
			{
				return BrowserCmdFactory.constructErrorComm(this.myData, e.Message, 0);
			}

			JObject joDataResult = new JObject();
			joDataResult.Add("data", HelperClass.Base64Encode(cardContent.OuterXml));

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
