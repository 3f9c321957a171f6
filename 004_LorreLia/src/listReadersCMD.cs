/*
 * Lists the readers found by CardFactory. Each reader becomes an object with its name, "empty" set
 * to 1 when the reader reports no card and 0 otherwise, and "pinpad" always 0. The array is
 * returned under "readerlist" and is empty when no readers are listed. This command needs no card
 * and does not catch exceptions from ListReaders.
 */
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;
using libSmartCard.UI;

namespace LorreLia
{
	public class listReadersCMD : NoCardBrowserCMD
	{
		public listReadersCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			CardFactory myCardFactory = new CardFactory();
			ReaderList myReaders;

			JArray jaReaders = new JArray();

			myReaders = myCardFactory.ListReaders();
			foreach (ReaderListItem oReader in myReaders)
			{
				JObject jReader = new JObject();
				jReader.Add("readername", oReader.ReaderName);
				jReader.Add("empty", oReader.IsEmpty ? 1 : 0);
				jReader.Add("pinpad", 0);
				jaReaders.Add(jReader);
			}

			JObject joDataResult = new JObject();
			joDataResult.Add("readerlist", jaReaders);

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
