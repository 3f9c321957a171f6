/*
 * Shows a modal message box built from the payload's "title", "message" and "type". It returns the
 * button the user pressed as the DialogResult name, such as "OK", "Cancel", "Yes" or "No", under
 * "result". The type is matched without regard to case, so "YesNo" and "yesno" behave the same. It
 * needs no card and blocks until the box is closed.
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
	public class showMessageCMD : NoCardBrowserCMD
	{
		public showMessageCMD(JObject RequestData) : base(RequestData)
		{
		}

		public override JObject proceed(SmartCard myCard)
		{
			// A missing field reads as null, and a null type goes to the default case.
			string title = (string)this.myData["payload"]["title"];
			string message = (string)this.myData["payload"]["message"];
			string type = (String)this.myData["payload"]["type"];

			MessageBoxButtons oButtons;
			MessageBoxIcon oIcon;

			// A missing or unknown "type" falls back to a plain OK information box.
			switch (type?.ToLower())
			{
				// Only okcancel and yesno add a second button. Error and warning differ from the
				// default only in their icon, and info is the same as the default.
				case "okcancel":
					{
						oButtons = MessageBoxButtons.OKCancel;
						oIcon = MessageBoxIcon.Information;
						break;
					}
				case "yesno":
					{
						oButtons = MessageBoxButtons.YesNo;
						oIcon = MessageBoxIcon.Information;
						break;
					}
				case "error":
					{
						oButtons = MessageBoxButtons.OK;
						oIcon = MessageBoxIcon.Error;
						break;
					}
				case "warning":
					{
						oButtons = MessageBoxButtons.OK;
						oIcon = MessageBoxIcon.Warning;
						break;
					}
				case "info":
					{
						oButtons = MessageBoxButtons.OK;
						oIcon = MessageBoxIcon.Information;
						break;
					}
				default:
					{
						oButtons = MessageBoxButtons.OK;
						oIcon = MessageBoxIcon.Information;
						break;
					}
			}

			DialogResult result = MessageBox.Show(message, title, oButtons, oIcon);

			JObject joDataResult = new JObject();
			joDataResult.Add("result", result.ToString());
			return BrowserCmdFactory.constructResponse(this.myData, BrowserCmdFactory.ERROR_SUCCESS, joDataResult);
		}
	}
}
