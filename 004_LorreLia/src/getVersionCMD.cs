using System;
using Newtonsoft.Json.Linq;
using libSmartCard;
using TCOS_CardManager;
using libPCSC;
using System.Windows.Forms;
using libInterface;
using libCustomUI;
using System.Reflection;

namespace LorreLia
{
	public class getVersionCMD : NoCardBrowserCMD
	{
		public getVersionCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			Version aVersion = Assembly.GetExecutingAssembly().GetName().Version;
			string sVersionMajor = aVersion.Major.ToString();
			string sVersionMinor = aVersion.Minor.ToString();
			string sVersionFix = aVersion.Build.ToString();

			JObject joData = new JObject();
			joData.Add("major", sVersionMajor);
			joData.Add("minor", sVersionMinor);
			joData.Add("fix", sVersionFix);

			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joData);
		}
	}
}
