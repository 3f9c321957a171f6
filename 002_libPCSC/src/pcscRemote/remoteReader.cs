using System;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Diagnostics;

namespace libPCSC.pcscRemote
{
    /// <summary>
    /// remote Reader class - note that the server and the driver are really the same, we don't
    /// necessarily check everything in this class, since that's already taken care of in the watcher.
    /// </summary>
    public class remoteReader
    {
        public string ProviderQueue;
        private Thread CommandWatch;
        private bool stopThread = false;
        private int id;
        public remoteConfiguration myConfig;
        private HttpWebRequest ThreadRequest = null;
        private EventHandler<CommandArgs> commandHandler;
        public event EventHandler<CommandArgs> onCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { commandHandler += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { commandHandler -= value; }
        }

        #region constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public remoteReader(remoteConfiguration r, EventHandler<CommandArgs> onCom)
        {
            myConfig = r;
            this.commandHandler = onCom;
        }
        #endregion
        
        #region ro_properties
        public int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return id; }
        }

        public bool Connected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }

        #endregion

        #region public_functions
        /// <summary>
        /// The real XP/2008 driver will run a single-threaded app whose only job is to watch
        /// the request queue and to service the commands that are received on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void watchCommand()
        {
            Trace.WriteLine("Watching " + myConfig.Prefix + " for incoming command...");
            string watchURL = String.Join("", myConfig.uri, myConfig.Prefix, "Reader/", ID.ToString(), "/Commands");
            // Each pass opens a fresh request and blocks in GetResponse until the server answers;
            // one pass runs even when stopThread is already set.
            do
            {
                if (ThreadRequest == null)
                {
                    ThreadRequest = (HttpWebRequest)WebRequest.Create(watchURL);
                    ThreadRequest.KeepAlive = false;
                }
                ThreadRequest.Method = "GET";
                Debug.WriteLine("Web Request: " + ThreadRequest.RequestUri.ToString());
                using (HttpWebResponse response = (HttpWebResponse)ThreadRequest.GetResponse())
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    string thiscommand = reader.ReadToEnd();
                    // An empty body means no command, and the loop asks again.
                    if (thiscommand.Length > 0)
                    {
                        // Surrounding newlines are stripped because CommandArgs splits on single
                        // spaces and requires exactly five parts.
                        CommandArgs ec = new CommandArgs(thiscommand.TrimStart('\n').TrimEnd('\n'));
                        this.ThreadRequest.Abort();
                        // Throws if no handler was supplied; a CommandArgs parse error also ends
                        // the loop.
                        commandHandler(this, ec);
                    }
                }
                // Cleared so the next pass creates a new request, since KeepAlive is off.
                ThreadRequest = null;
            } while (!stopThread);
            Trace.WriteLine("Break");
            ThreadRequest?.Abort();
            ThreadRequest = null;
        }
        #endregion
    }
}
