using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// libCustomUI's CertificateManager on the card stand-in, one job per test, run by tests/CustomUIHost (net48) under
    /// Mono. Each test starts with a fresh card. The card's DF 4300 (card.profile, libCustomUI section) has key slots
    /// 43n1 (public key) / 43n2 (certificate): slot 1 holds one.cer's key and one.cer, slot 2 two.cer's key and no
    /// certificate, slot 3 nothing; record EF 4330 holds one.cer in record 1. Prompts are answered with xdotool.
    /// </summary>
    public class CertificateManagerTests
    {
        const string Aid = "D27600009843455254";

        public CertificateManagerTests() { CardStandIn.Restart(); }

        internal static string Data(string file) => Path.Combine(CardStandIn.Root, "tests", "data", "customui", file);

        static string Cert(string file) => new X509Certificate2(File.ReadAllBytes(Data(file))).Thumbprint;

        /// <summary>Starts the host with one job; Result waits for its RESULT line.</summary>
        internal static Process Start(params string[] args)
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(CardStandIn.Root, "tests", "CustomUIHost", "bin",
                Environment.GetEnvironmentVariable("CFG") ?? "Debug", "net48", "CustomUIHost.exe"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            return Process.Start(psi);
        }

        internal static string Result(Process p)
        {
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException("CustomUIHost did not end"); }
            string line = output.Result.Split('\n').FirstOrDefault(l => l.StartsWith("RESULT "));
            Assert.True(line != null, "no result: " + output.Result);
            return line.Substring(7).Trim();
        }

        internal static string Run(params string[] args) => Result(Start(args));

        /// <summary>Thumbprint of the certificate LoadCert reads from the file (or "null").</summary>
        static string Load(string fid, string rnr = "") => Run("load", Aid, fid, rnr).Split(' ')[0];

        /// <summary>Waits for a window titled title (if given), then clicks its button as a user would.</summary>
        static void Click(string title, string button)
        {
            if (title != null) LorreLiaHost.Xdotool("search", "--sync", "--name", "^" + title + "$");
            string w = LorreLiaHost.Xdotool("search", "--sync", "--name", "^" + button + "$").Split('\n')[0];
            // a click that comes while the window is mapped but not yet ready for input is lost: it is sent again
            for (int i = 0; i < 100 && LorreLiaHost.Xdotool("search", "--name", "^" + button + "$").Contains(w); i++)
            {
                if (i % 20 == 0) LorreLiaHost.Xdotool("mousemove", "--window", w, "10", "10", "click", "1");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void LoadCert_ByAidAndFid_ReadsTheCertificate()
        {
            Assert.Equal(Cert("one.cer") + " C=DE, O=VCARD, CN=CustomUI Slot One", Run("load", Aid, "4302"));
            Assert.Equal("True", Run("certthere", Aid, "4302"));
            Assert.Equal("null", Load("4312")); // an empty certificate file
            Assert.Equal("null", Load("4399")); // no such file
        }

        [Fact]
        public void LoadCert_ByPath_ReadsTheCertificate()
        {
            Assert.StartsWith(Cert("one.cer") + " ", Run("loadpath", "3F00/4300/4302"));
            Assert.Equal("null", Run("loadpath", "3F00/4300/4399"));
        }

        [Fact]
        public void LoadCert_ByRecord_ReadsTheCertificate()
        {
            Assert.Equal(Cert("one.cer"), Load("4330", "1"));
            Assert.Equal("null", Load("4330", "2")); // a record with one zero byte
        }

        [Fact]
        public void WriteCertificateToExistingFile_GrowsTheFileAndWrites()
        {
            // 4322 has 100 bytes: the file is created again at the certificate's size
            Assert.StartsWith("True 9000", Run("writeexisting", Data("two.cer"), Aid, "4322"));
            Assert.Equal(Cert("two.cer"), Load("4322"));
            Assert.StartsWith("False 6A82", Run("writeexisting", Data("two.cer"), Aid, "4399"));
        }

        [Fact]
        public void WriteCertificateToNewFile_CreatesTheFile()
        {
            Assert.StartsWith("True 9000", Run("writenew", Data("two.cer"), Aid, "4340"));
            Assert.Equal(Cert("two.cer"), Load("4340"));
            Assert.Equal("False A400 File exists! writeCertificateToNewFile", Run("writenew", Data("two.cer"), Aid, "4302"));
            Assert.Equal(Cert("one.cer"), Load("4302"));
        }

        [Fact]
        public void ImportCert_MatchingKey_WritesWithoutPrompt()
        {
            Assert.Equal("True", Run("import", Data("two.cer"), Aid, "4312", "4311", "false"));
            Assert.Equal(Cert("two.cer"), Load("4312"));
        }

        [Fact]
        public void ImportCert_MismatchingKey_AsksAndNoKeepsTheCard()
        {
            var host = Start("import", Data("other.cer"), Aid, "4312", "4311", "false");
            Click("Certificate differs from public key on Card !", "No");
            Assert.Equal("False", Result(host));
            Assert.Equal("null", Load("4312"));
        }

        [Fact]
        public void ImportCertOnly_Deletable_CreatesTheFileAtTheCertificatesSize()
        {
            Assert.Equal("True", Run("importonly", Data("other.cer"), Aid, "4312", "", "true"));
            Assert.Equal(Cert("other.cer"), Load("4312"));
            // a record number that is no number: the import throws, and its transaction ends all the same
            Assert.Equal("FormatException free", Run("importonly", Data("two.cer"), Aid, "4330", "x", "false"));
        }

        [Fact]
        public void Overwrite_AsUserChoosesFileAndConfirms_ReplacesTheCertificate()
        {
            // the file dialog opens on the desktop folder and refuses any file name while that folder is missing
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.Create);
            var host = Start("overwrite", Aid, "4302");
            string dialog = LorreLiaHost.Xdotool("search", "--sync", "--name", "^Choose certificate$").Split('\n')[0];
            LorreLiaHost.Xdotool("windowfocus", "--sync", dialog, "type", "--delay", "20", Data("two.cer"));
            LorreLiaHost.Xdotool("windowfocus", "--sync", dialog, "key", "Return");
            Click("Public Key mismatch", "OK");    // two.cer has another key than the certificate on the card
            Click(null, "OK");                     // "Certificate successfully overridden"
            Assert.Equal("True", Result(host));
            Assert.Equal(Cert("two.cer"), Load("4302"));
        }

        [Fact]
        public void DeleteCert_File_DeletesIt()
        {
            Assert.Equal("True", Run("deletefile", Aid, "4302"));
            Assert.Equal("null", Load("4302"));
            Assert.Equal("False", Run("deletefile", Aid, "4302"));
        }

        [Fact]
        public void DeleteCert_Record_AsUserConfirms_ClearsIt()
        {
            var host = Start("deleterecord", Aid, "4330", "1");
            Click(null, "OK"); // "Do you really want to delete this certificate?"
            Click(null, "OK"); // "Certificate deleted successfully!"
            Assert.Equal("True", Result(host));
            Assert.Equal("null", Load("4330", "1"));
        }

        [Fact]
        public void GetFreeKeySlot_FindsTheSlotWithoutPublicKey()
        {
            Assert.Equal("4321:4322", Run("freekey", Aid, "4301:4302", "4311:4312", "4321:4322"));
            Assert.Equal("none", Run("freekey", Aid, "4301:4302", "4311:4312"));
        }

        [Fact]
        public void GetFreeCertSlot_FindsTheEmptySlotOfTheCertificatesKey()
        {
            Assert.Equal("4311:4312", Run("freecert", Data("two.cer"), Aid, "4301:4302", "4311:4312"));
            Assert.Equal("none", Run("freecert", Data("other.cer"), Aid, "4301:4302", "4311:4312"));
        }

        [Fact]
        public void Example_LoadsTheCardsCertificateAndWritesToTheFreeSlot()
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(CardStandIn.Root, "examples", "CertificateManagerExample", "bin",
                Environment.GetEnvironmentVariable("CFG") ?? "Debug", "net48", "CertificateManagerExample.exe"));
            psi.ArgumentList.Add(Data("two.cer"));
            using var p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.Contains("Certificate on the card: VCARD Test User", output);
            Assert.Contains("Read back: C=DE, O=VCARD, CN=CustomUI Slot Two (" + Cert("two.cer") + ")", output);
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void GetCNFromSubject_TakesTheCommonName()
        {
            Assert.Equal("CustomUI Slot One", Run("cn", "C=DE, O=VCARD, CN=CustomUI Slot One"));
            Assert.Equal("Doe, John", Run("cn", "CN=\"Doe, John\", O=VCARD"));
            Assert.Equal("O=VCARD", Run("cn", "O=VCARD"));
        }
    }

    /// <summary>
    /// libCustomUI's PinVerify (rule file libPinVerifyRules.xml in the config folder), run by tests/CustomUIHost.
    /// Result: Init's result, Verify's result, the returned PinRuleReturnValue's Value and rule id.
    /// </summary>
    public class PinVerifyTests
    {
        static string Rules => CertificateManagerTests.Data("pinrules") + "/";

        static string Verify(string dir, string pin) => CertificateManagerTests.Run("pin", dir, pin, "4", "8");

        [Fact]
        public void RuleFile_PinBreakingARule_IsRuledOut()
        {
            Assert.Equal("True RuledOut RuledOut 1", Verify(Rules, "147770"));
            Assert.Equal("True RuledOut RuledOut 3", Verify(Rules, "2015"));
            Assert.Equal("True Ok Ok -", Verify(Rules, "147036"));
        }

        [Fact]
        public void RuleFile_TooShortPin_IsToShort()
        {
            Assert.Equal("True ToShort ToShort 1", Verify(Rules, "147"));
        }

        [Fact]
        public void RuleFile_TooLongPin_IsToLong()
        {
            Assert.Equal("True ToLong ToLong 1", Verify(Rules, "147036925"));
        }

        [Fact]
        public void NoRuleFile_GivesNoRules()
        {
            Assert.Equal("True NoRules NoRules -", Verify(CertificateManagerTests.Data("") , "1111"));
        }
    }
}
