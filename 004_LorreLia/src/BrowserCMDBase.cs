/*
 * Two abstract bases for browser commands. Each keeps the request JSON for its proceed
 * implementation to read. CardBrowserCMD says it needs a card and takes the reader name from the
 * request's readername property. NoCardBrowserCMD says it needs no card and gives an empty reader
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorreLia
{
    public abstract class CardBrowserCMD : IBrowserCmd
    {
        protected JObject myData;
        public abstract JObject proceed(libSmartCard.SmartCard myCard);
             
        public CardBrowserCMD(JObject RequestData)
        {
            myData = RequestData;
        }
        public string NullOrEmpty(string s)
        {
            return s ?? "";
        }
        /// <summary>
        /// The explicit string cast gives null when readername is absent, so this can return null.
        /// The empty string comes only when no request object was given.
        /// </summary>
        public string ReaderName { get { if (myData != null) { return (string)myData[BrowserCmdFactory.PROP_READER]; } return ""; } }
        public bool requireCard { get { return true; } }
        public System.Windows.Forms.Form? MainWindow { get; set; }
     
    }

    public abstract class NoCardBrowserCMD : IBrowserCmd
    {
        protected JObject myData;
        public abstract JObject proceed(libSmartCard.SmartCard myCard);

        public NoCardBrowserCMD(JObject RequestData)
        {
            myData = RequestData;
        }
        public string NullOrEmpty(string s)
        {
            return s ?? "";
        }

        public bool requireCard { get { return false; } }
        public string ReaderName { get { return ""; } }
        public System.Windows.Forms.Form? MainWindow { get; set; }
    }
}
