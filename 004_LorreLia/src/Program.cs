using System;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using libInterface;
using libSmartCard;

namespace LorreLia
{
    /// <summary>
    /// Native-messaging host: the browser starts it and sends framed JSON requests on stdin; each answer goes out on
    /// stdout. Requests run one after another on the UI thread, which owns the hidden DebugView and every dialog.
    /// </summary>
    static class Program
    {
        static DebugView view;
        // keeps one connection per reader across requests, so begintransaction and endtransaction reach the same one
        static readonly CardFactory factory = new CardFactory();

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            view = new DebugView();
            IntPtr handle = view.Handle; // Invoke works while the form stays hidden
            stdioWatcher watcher = new stdioWatcher();
            watcher.onCmdReceived += (s, req) =>
            {
                if (req != null) // null: the browser closed stdin, watchSTDIN ends
                    stdioWatcher.WriteStdOUT((JObject)view.Invoke(new Func<JObject>(() => Handle(req))));
            };
            new Thread(() => { watcher.watchSTDIN(); view.BeginInvoke(new MethodInvoker(Application.Exit)); }) { IsBackground = true }.Start();
            Application.Run();
        }

        static JObject Handle(JObject req)
        {
            JObject resp;
            try
            {
                IBrowserCmd cmd = BrowserCmdFactory.createBrowserCmd(req);
                cmd.MainWindow = view;
                SmartCard card = null;
                if (cmd.requireCard)
                    card = string.IsNullOrEmpty(cmd.ReaderName) ? factory.GetSharedCard() : factory.GetSharedSmartCard(cmd.ReaderName);
                resp = cmd.proceed(card);
            }
            catch (Exception)
            {
                resp = BrowserCmdFactory.constructErrorUnknown(req);
            }
            view.Debug(req + " => " + resp);
            return resp;
        }
    }
}
