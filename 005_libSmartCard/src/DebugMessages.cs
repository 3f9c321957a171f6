using System;
using libPCSC;

namespace libSmartCard.Utility
{
    /// <summary>One line of debug output.</summary>
    public class SmartAPDUEventArgs : EventArgs
    {
        public SmartAPDUEventArgs(string output) { Output = output; }
        public string Output { get; }
    }

    /// <summary>Process-wide debug output: every message goes to the OnAdd subscribers (on the caller's thread).</summary>
    public class DebugMessages
    {
        public enum Object { App, Card }

        public static DebugMessages Singleton { get; } = new DebugMessages();

        public event EventHandler<SmartAPDUEventArgs> OnAdd;

        public void Info(string text, Object source) { OnAdd?.Invoke(this, new SmartAPDUEventArgs(text)); }
    }

    /// <summary>Logs each command and answer of SmartCard.Transmit ("> command", "&lt; SW sw data") to DebugMessages.</summary>
    public class SmartApduLogger
    {
        public void Log(byte[] command, byte[] response)
        {
            Add("> " + HelperClass.HexValuesToHexString(command));
            Add(("< SW " + HelperClass.HexValuesToHexString(response, response.Length - 2, 2) + " "
                + HelperClass.HexValuesToHexString(response, 0, response.Length - 2)).TrimEnd());
        }

        /// <summary>The logger keeps no lines (each goes straight to DebugMessages), so there is nothing to clear.</summary>
        public void ClearLogs() { }

        private void Add(string line) => DebugMessages.Singleton.Info(line, DebugMessages.Object.Card);
    }
}
