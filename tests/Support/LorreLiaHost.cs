using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Security.Tests.Support
{
    /// <summary>
    /// Starts the built LorreLia.exe under Mono the way a browser does and speaks its framing: a 4-byte little-endian
    /// length, then UTF-8 JSON. Dialogs are answered with xdotool on the display run-tests.sh set.
    /// </summary>
    public sealed class LorreLiaHost : IDisposable
    {
        public static string Exe => Path.Combine(CardStandIn.Root, "004_LorreLia", "bin",
            Environment.GetEnvironmentVariable("CFG") ?? "Debug", "net48", "LorreLia.exe");

        public readonly Process Process;
        Task<JsonNode> reading; // a read that timed out goes on and gives the next answer

        public LorreLiaHost()
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Exe);
            Process = Process.Start(psi);
            Process.ErrorDataReceived += (s, e) => { };
            Process.BeginErrorReadLine();
        }

        public void Send(string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            Stream stdin = Process.StandardInput.BaseStream;
            stdin.Write(BitConverter.GetBytes(body.Length));
            stdin.Write(body);
            stdin.Flush();
        }

        /// <summary>The next answer; null when none comes within the timeout.</summary>
        public JsonNode Receive(int timeoutMs = 30000)
        {
            reading ??= Task.Run(() =>
            {
                Stream stdout = Process.StandardOutput.BaseStream;
                byte[] length = new byte[4];
                stdout.ReadExactly(length);
                byte[] body = new byte[BitConverter.ToInt32(length)];
                stdout.ReadExactly(body);
                return JsonNode.Parse(body);
            });
            if (!reading.Wait(timeoutMs)) return null;
            JsonNode answer = reading.Result;
            reading = null;
            return answer;
        }

        public JsonNode Request(string json)
        {
            Send(json);
            return Receive();
        }

        /// <summary>Waits for the window titled title, then types each text into it; "{Key}" presses Key (Tab, Return ...).</summary>
        public static void Answer(string title, params string[] input)
        {
            string window = Xdotool("search", "--sync", "--onlyvisible", "--name", "^" + title + "$").Split('\n')[0];
            System.Threading.Thread.Sleep(300); // mapped is not yet ready for input
            foreach (string s in input)
                if (s.StartsWith('{')) Xdotool("windowfocus", "--sync", window, "key", s.Trim('{', '}'));
                else Xdotool("windowfocus", "--sync", window, "type", "--delay", "20", s);
        }

        public static string Xdotool(params string[] args)
        {
            var psi = new ProcessStartInfo("xdotool") { RedirectStandardOutput = true };
            foreach (string a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(20000)) { p.Kill(); throw new TimeoutException("xdotool " + string.Join(" ", args)); }
            return output.Result;
        }

        public void Dispose()
        {
            try { Process.StandardInput.Close(); } catch (IOException) { }
            if (!Process.WaitForExit(10000)) Process.Kill(true);
            Process.Dispose();
        }
    }
}
