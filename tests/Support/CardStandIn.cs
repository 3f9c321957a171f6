using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests.Support
{
    /// <summary>
    /// Starts, stops and restarts the card stand-in (stubs/VirtualCard), a vpcd client: starting it inserts the card,
    /// stopping it removes the card. run-tests.sh starts one and names its pid file.
    /// </summary>
    public static class CardStandIn
    {
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Security.sln"))) dir = dir.Parent;
                return dir?.FullName ?? throw new InvalidOperationException("Security.sln not found");
            }
        }

        static string Cfg => Environment.GetEnvironmentVariable("CFG") ?? "Debug";
        static string Dll => Environment.GetEnvironmentVariable("VIRTUALCARD_DLL")
            ?? Path.Combine(Root, "stubs", "VirtualCard", "bin", Cfg, "net10.0", "VirtualCard.dll");
        static string PidFile => Environment.GetEnvironmentVariable("VIRTUALCARD_PIDFILE")
            ?? Path.Combine(Root, "tests", "virtualcard.pid");

        /// <summary>Removes the card: ends the running stand-in, if any.</summary>
        public static void Stop()
        {
            if (!File.Exists(PidFile)) return;
            if (int.TryParse(File.ReadAllText(PidFile).Trim(), out int pid))
            {
                try
                {
                    using var p = Process.GetProcessById(pid);
                    p.Kill();
                    p.WaitForExit(5000);
                }
                catch (ArgumentException) { }
                catch (InvalidOperationException) { }
            }
            File.Delete(PidFile);
            Thread.Sleep(1500); // pcscd notices the removal on its next poll
        }

        /// <summary>Inserts a fresh card (the profile's state) on the first vpcd reader, and waits until it is ready.</summary>
        public static void Restart(string profile = null, int port = 35963)
        {
            Stop();
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Dll);
            if (profile != null) { psi.ArgumentList.Add("--profile"); psi.ArgumentList.Add(profile); }
            psi.ArgumentList.Add("--port"); psi.ArgumentList.Add(port.ToString());
            var proc = Process.Start(psi);
            File.WriteAllText(PidFile, proc.Id.ToString());
            var ready = new ManualResetEventSlim();
            long last = Environment.TickCount64; // the stand-in prints a line for each command it answers
            proc.OutputDataReceived += (s, e) =>
            {
                Interlocked.Exchange(ref last, Environment.TickCount64);
                if (e.Data != null && e.Data.StartsWith("READY")) ready.Set();
            };
            proc.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("card stand-in did not become ready");
            // Waits until the card is quiet: a card manager app started by an earlier test reads the new card from its
            // reader monitor, and its commands would otherwise interleave with the test's (another file selected).
            for (int i = 0; i < 150 && Environment.TickCount64 - Interlocked.Read(ref last) < 700; i++) Thread.Sleep(100);
        }
    }
}
