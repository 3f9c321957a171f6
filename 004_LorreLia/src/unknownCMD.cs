/*
 * Answers any request it receives with a bare object whose "action" is "unknown". The object is
 * built directly, not through BrowserCmdFactory, so it carries none of the request's fields.
 */
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;
using System.Security.Cryptography.X509Certificates;



namespace LorreLia
{
	public class unknownCMD : NoCardBrowserCMD
	{
		public unknownCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			JObject joResponse = new JObject(
						new JProperty("action", "unknown")
					);
			return joResponse;
		}
	}
}
