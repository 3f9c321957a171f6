/*
 * Drives LorreLia through LorreLiaHost, one process per test, by sending JSON requests and
 * checking the replies, mostly against the card in reader Virtual PCD 00 00. Ok asserts error code
 * 0 and returns the response node. Error cases read the raw reply's error node instead. Transmit,
 * Pin, Sign and Cert build requests or unpack answers. Tests that depend on or change the card's
 * state call CardStandIn.Restart first. PIN and message requests are split into Send, an answer
 * typed or clicked on the display, and Receive, because the reply only comes once the dialog
 * closes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// LorreLia started as the browser starts it (mono LorreLia.exe, framed JSON on stdin/stdout) against the card
    /// stand-in with stubs/VirtualCard/card.profile; PIN dialogs and message boxes are answered on the X display.
    /// </summary>
    public class LorreLiaTests
    {
        /// <summary>
        /// The aid in the requests that name the card's application. GetCardStructure checks that
        /// the card lists it on DF 5015.
        /// </summary>
        const string App = "D27600006601"; // the profile's PKCS#15 application (DF 5015)

        static JsonNode Ok(JsonNode answer)
        {
            Assert.NotNull(answer);
            // A reply with no error node fails as well, because indexing into the missing node
            // throws before the comparison.
            Assert.Equal(0, (int)answer["error"]["code"]);
            return answer["response"];
        }

        /// <summary>
        /// Upper-case hex of the ASCII bytes. Hex("654321") is 363534333231, six bytes, which is
        /// why the PIN commands carry 06 right before it.
        /// </summary>
        static string Hex(string ascii) => Convert.ToHexString(Encoding.ASCII.GetBytes(ascii));

        // sends every capdu in turn (ToList: Select(...).Last() alone would send only the last), returns the last answer
        static string Transmit(LorreLiaHost host, params string[] capdus) =>
            capdus.Select(c => (string)Ok(host.Request($$$"""{"action":"transmit","id":9,"payload":{"capdu":"{{{c}}}"}}"""))["rapdu"]).ToList().Last();

        /// <summary>Sends a PIN request, answers its dialog titled title with input, returns the response.</summary>
        static JsonNode Pin(LorreLiaHost host, string request, string title, params string[] input)
        {
            host.Send(request);
            // The title must match the dialog LorreLia opens. The input strings are typed in turn,
            // with {Tab} moving between fields and {Return} confirming.
            LorreLiaHost.Answer(title, input);
            return Ok(host.Receive());
        }

        /// <summary>
        /// Builds a signandgetcert request on App. The decryption flag decides whether the card
        /// deciphers or signs data with keyid, and the answer carries both the result and the
        /// content of ef.
        /// </summary>
        static JsonNode Sign(LorreLiaHost host, string ef, string keyid, bool decryption, string data) =>
            Ok(host.Request($$$"""{"action":"signandgetcert","id":2,"payload":{"aid":"{{{App}}}","ef":"{{{ef}}}","keyid":"{{{keyid}}}","decryption":{{{(decryption ? "true" : "false")}}},"data":"{{{data}}}"}}"""));

        /// <summary>The certificate a signandgetcert answer carries: the EF's DER certificate without the zeros after it.</summary>
        static X509Certificate2 Cert(JsonNode r)
        {
            // The certificate field is the EF's whole content in hex, which may run on past the
            // certificate in zeros.
            byte[] ef = Convert.FromHexString((string)r["certificate"]);
            // With a two-byte long-form DER length, the length sits in bytes 2 and 3 after the tag
            // and 82, and the 4 header bytes are added. For example, ef[2]=03 and ef[3]=1A give
            // 4+794=798 bytes. The rule holds for certificates whose content length is 256 to
            // 65535 bytes.
            return X509CertificateLoader.LoadCertificate(ef.AsSpan(0, 4 + (ef[2] << 8 | ef[3])));
        }

        [Fact]
        public void ListReaders()
        {
            using var host = new LorreLiaHost();
            // Single fails if a reader name is missing from readerlist or appears twice.
            var readers = Ok(host.Request("""{"action":"listreaders","id":1}"""))["readerlist"].AsArray();
            // empty is 0 for the reader holding the card and 1 for the second reader.
            Assert.Equal(0, (int)readers.Single(r => (string)r["readername"] == "Virtual PCD 00 00")["empty"]);
            Assert.Equal(1, (int)readers.Single(r => (string)r["readername"] == "Virtual PCD 00 01")["empty"]);
        }

        [Fact]
        public void GetVersion()
        {
            using var host = new LorreLiaHost();
            var v = Ok(host.Request("""{"action":"getversion","id":1}"""));
            // The expected version comes from the built executable's assembly metadata, so version
            // changes need no test edit. fix is compared with Build, and Revision plays no part.
            Version built = AssemblyName.GetAssemblyName(LorreLiaHost.Exe).Version;
            Assert.Equal($"{built.Major}.{built.Minor}.{built.Build}", $"{v["major"]}.{v["minor"]}.{v["fix"]}");
        }

        [Fact]
        public void GetCardInfo()
        {
            using var host = new LorreLiaHost();
            var info = Ok(host.Request("""{"action":"getcardinfo","id":1,"readername":"Virtual PCD 00 00"}"""));
            Assert.Equal("VCARD 3.0", (string)info["name"]);
            // The same digits appear in the serial number file that the next test reads.
            Assert.Equal("1234567890ABCDEF", (string)info["cardNumber"]);
            Assert.StartsWith("3B", (string)info["atr"]);
        }

        [Fact]
        public void TransmitReadsTheSerialNumberFile()
        {
            using var host = new LorreLiaHost();
            // Selects 3F00, then 2F02, then reads. The last answer is the file's ten bytes
            // 5A081234567890ABCDEF followed by status 9000.
            Assert.Equal("5A081234567890ABCDEF9000", Transmit(host, "00A4000C023F00", "00A4020C022F02", "00B0000000"));
            // A second read with no new select still succeeds, so the selection lasts across
            // requests on one host. The answer also carries the status word on its own.
            var last = Ok(host.Request("""{"action":"transmit","id":2,"payload":{"capdu":"00B0000000"}}"""));
            Assert.Equal("9000", (string)last["statusword"]);
            Assert.Equal("6700", Transmit(host, "A0")); // shorter than a command header: the card's answer, no hang
            Assert.Contains("0x80100004", (string)host.Request("""{"action":"transmit","id":3,"payload":{"capdu":""}}""")["error"]["text"]); // no command: refused, no hang
        }

        [Fact]
        public void GetCertificate()
        {
            // Puts the card back in the profile's state, whatever earlier tests did to its files
            // and PINs.
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            var r = Ok(host.Request($$$"""{"action":"getcertificate","id":1,"payload":{"aid":"{{{App}}}","ef":"C000","certid":"c1"}}"""));
            // certid comes back unchanged, so an answer can be matched to the certificate that was
            // asked for.
            Assert.Equal("c1", (string)r["certid"]);
            // data loads directly, without the trimming that Cert applies to signandgetcert
            // answers.
            var cert = X509CertificateLoader.LoadCertificate(Convert.FromHexString((string)r["data"]));
            Assert.Equal("VCARD Test User", cert.GetNameInfo(X509NameType.SimpleName, false));
        }

        [Fact]
        public void UpdateCertificate()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // Writes the 11 bytes of "New content" to EF 4001 of the application.
            var r = Ok(host.Request($$$"""{"action":"updatecertificate","id":1,"payload":{"aid":"{{{App}}}","ef":"4001","data":"{{{Hex("New content")}}}"}}"""));
            Assert.Equal("9000", (string)r["statusword"]);
            // The write covers only its own length from the start. Reading back gives the 11 new
            // bytes and then the file's old content, here starting with "the VCARD", so the file
            // is neither cut short nor cleared.
            Assert.StartsWith(Hex("New contentthe VCARD"), Transmit(host, "00A4040C06" + App, "00A4020C024001", "00B0000000"));
        }

        [Fact]
        public void SignAndGetCert()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // PIN 81 is verified through the dialog before signing. This request carries no aid.
            Assert.Equal("ok", (string)Pin(host, """{"action":"verifypin","id":1,"payload":{"id":"81","name":"Signature PIN"}}""",
                "Signature PIN", "654321", "{Return}")["state"]);
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("signed by LorreLia"));
            // The prefix is followed by the 32-byte hash so the card signs a whole DigestInfo.
            // VerifyHash with SHA256 and Pkcs1 rebuilds the same structure from hash and compares.
            string digestInfo = "3031300D060960864801650304020105000420" + Convert.ToHexString(hash);
            var r = Sign(host, "C000", "84", false, digestInfo);
            // The public key comes from the certificate in the same answer, so the signature and
            // the certificate are checked as a pair.
            Assert.True(Cert(r).GetRSAPublicKey().VerifyHash(hash, Convert.FromHexString((string)r["signature"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.Equal("9000", (string)r["statusword"]);
        }

        [Fact]
        public void SignAndGetCertDecryptsWithRsaAndSignsWithEc()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // Both PINs are verified with raw commands, so no dialog opens: reference 81 with
            // 654321 and reference 01 with 123456, each six ASCII bytes after the length 06.
            Assert.Equal("9000", Transmit(host, "0020008106" + Hex("654321"), "0020000106" + Hex("123456")));
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("deciphered by LorreLia"));
            // the card deciphers 00 || 00 01 FF..FF 00 || data, which with the private key is data's PKCS#1 signature
            var r = Sign(host, "C000", "84", true, "3031300D060960864801650304020105000420" + Convert.ToHexString(hash));
            Assert.True(Cert(r).GetRSAPublicKey().VerifyHash(hash, Convert.FromHexString((string)r["signature"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // Key 85 on EF C200 gets the bare hash, with no DigestInfo. ECDsa.VerifyHash with two
            // arrays expects r and s side by side, so that is the form the answer must carry.
            r = Sign(host, "C200", "85", false, Convert.ToHexString(hash));
            Assert.True(Cert(r).GetECDsaPublicKey().VerifyHash(hash, Convert.FromHexString((string)r["signature"])));
        }

        [Fact]
        public void GetPinStatus()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // The payload is an array with one entry per PIN, and the second entry has no aid. The
            // answers are read in request order.
            var pins = Ok(host.Request($$$"""{"action":"getpinstatus","id":1,"payload":[{"id":"81","aid":"{{{App}}}"},{"id":"82"}]}""")).AsArray();
            // PIN 81 has 3 tries after a restart.
            Assert.Equal(("81", "ok", 3), ((string)pins[0]["id"], (string)pins[0]["state"], (int)pins[0]["retries"]));
            // PIN 82 still holds its initial null PIN, which InitPin below replaces.
            Assert.Equal("nullpin", (string)pins[1]["state"]);
        }

        [Fact]
        public void VerifyPin()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            var r = Pin(host, $$$"""{"action":"verifypin","id":1,"payload":{"aid":"{{{App}}}","id":"81","name":"Signature PIN"}}""", "Signature PIN", "654321", "{Return}");
            Assert.Equal(("ok", "9000"), ((string)r["state"], (string)r["statusword"]));
        }

        [Fact]
        public void ChangePin()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            var r = Pin(host, """{"action":"changepin","id":1,"payload":{"id":"81","name":"Signature PIN"}}""",
                "Signature PIN", "654321", "{Tab}", "135790", "{Tab}", "135790", "{Return}");
            Assert.Equal(("ok", "9000"), ((string)r["state"], (string)r["statusword"]));
            Assert.Equal("9000", Transmit(host, "0020008106" + Hex("135790")));
        }

        [Fact]
        public void InitPin()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // Every call types the same new PIN twice. Only the nullpin in the request varies.
            JsonNode Init(string nullPin) => Pin(host, $$$"""{"action":"initpin","id":1,"payload":{"id":"82","name":"New PIN 82","nullpin":"{{{nullPin}}}"}}""",
                "New PIN 82", "246810", "{Tab}", "246810", "{Return}");
            var r = Init("999999");
            // A wrong null PIN is refused with state failed and status word 63C2, which under ISO
            // 7816 counts two tries left.
            Assert.Equal(("failed", "63C2"), ((string)r["state"], (string)r["statusword"]));
            // With the right null PIN, 000000, the typed 246810 becomes PIN 82.
            r = Init("000000");
            Assert.Equal(("ok", "9000"), ((string)r["state"], (string)r["statusword"]));
            Assert.Equal("9000", Transmit(host, "0020008206" + Hex("246810")));
            // an application the card cannot select: its answer, and no dialog
            r = host.Request("""{"action":"initpin","id":2,"payload":{"aid":"D2760000FFFF","id":"82","nullpin":"000000"}}""");
            // Code 3 carries only the card's status word in the text, after " | SW: ".
            Assert.Equal((3, " | SW: 6A82"), ((int)r["error"]["code"], (string)r["error"]["text"]));
        }

        [Fact]
        public void ResetPin()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // "name" empty: the dialog's title is the label the card lists for the application's PIN
            var r = Pin(host, $$$"""{"action":"resetpin","id":1,"payload":{"aid":"{{{App}}}","id":"81","name":""}}""",
                "Signature PIN", "12345678", "{Tab}", "112233", "{Tab}", "112233", "{Return}");
            // The PUK 12345678, typed first, lets PIN 81 be replaced by 112233.
            Assert.Equal(("ok", "9000"), ((string)r["state"], (string)r["statusword"]));
            Assert.Equal("9000", Transmit(host, "0020008106" + Hex("112233")));
            // Without a name and with an AID the card cannot select, the request ends at that
            // select, as in InitPin.
            r = host.Request("""{"action":"resetpin","id":2,"payload":{"aid":"D2760000FFFF","id":"81"}}""");
            Assert.Equal((3, " | SW: 6A82"), ((int)r["error"]["code"], (string)r["error"]["text"]));
        }

        [Fact]
        public void ShowMessageAnsweredByClick()
        {
            using var host = new LorreLiaHost();
            // Sent without waiting, because the reply comes only after a button is clicked.
            host.Send("""{"action":"showmessage","id":1,"payload":{"title":"Question","message":"Delete the key?","type":"yesno"}}""");
            // --sync waits until a window titled exactly Question exists. The first output line is
            // its id.
            string window = LorreLiaHost.Xdotool("search", "--sync", "--name", "^Question$").Split('\n')[0];
            System.Threading.Thread.Sleep(300); // mapped is not yet ready for input
            // The text after "Geometry: " reads width x height, and is split into the two numbers.
            string[] size = LorreLiaHost.Xdotool("getwindowgeometry", window).Split("Geometry: ")[1].Trim().Split('x');
            // the buttons sit side by side at the bottom: Yes on the left half, No on the right
            LorreLiaHost.Xdotool("mousemove", "--window", window, (int.Parse(size[0]) * 3 / 4).ToString(), (int.Parse(size[1]) - 20).ToString(), "click", "1");
            // The right-hand button is No, and that is what the reply names.
            Assert.Equal("No", (string)Ok(host.Receive())["result"]);
        }

        [Fact]
        public void GetCardStructure()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            // fileContent is sent as the string "true". Without it, the request fails with code 4,
            // as checked below.
            var r = Ok(host.Request("""{"action":"getcardstructure","id":1,"payload":{"fileContent":"true"}}"""));
            // data is base64 of UTF-8 XML whose root element is the master file. Files appear as
            // elements with their id in fid.
            var mf = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)r["data"])));
            Assert.Equal("3F00", (string)mf.Attribute("fid"));
            // Single fails if the fid appears more than once anywhere in the tree, so each
            // looked-up id must be unique.
            XElement Node(string fid) => mf.Descendants().Single(e => (string)e.Attribute("fid") == fid);
            // A transparent file's element holds its content as hex text.
            Assert.Equal("5A081234567890ABCDEF", Node("2F02").Value);
            Assert.Equal(App, (string)Node("5015").Attribute("aid"));
            // 4120 sits inside 4101, so nested files are child elements of their parent. The
            // content is the single child of the nested element.
            Assert.Equal(Hex("Nested file"), Node("4101").Elements().Single(e => (string)e.Attribute("fid") == "4120").Elements().Single().Value);
            // A record file lists one record element per record, in order.
            Assert.Equal(new[] { Hex("One"), Hex("Two") }, Node("4113").Elements("record").Select(e => e.Value));
            Assert.Equal(4, (int)host.Request("""{"action":"getcardstructure","id":2,"payload":{}}""")["error"]["code"]); // no fileContent
        }

        [Fact]
        public void Reconnect()
        {
            using var host = new LorreLiaHost();
            // result must be the JSON boolean true. The transmit afterwards shows the connection
            // still works.
            Assert.True((bool)Ok(host.Request("""{"action":"reconnect","id":1}"""))["result"]);
            Assert.Equal("9000", Transmit(host, "00A4000C023F00"));
        }

        [Fact]
        public void TransactionHoldsOtherHostsOff()
        {
            using var holder = new LorreLiaHost();
            using var other = new LorreLiaHost();
            Ok(holder.Request("""{"action":"begintransaction","id":1}"""));
            other.Send("""{"action":"transmit","id":2,"payload":{"capdu":"00A4000C023F00"}}""");
            // Receive(3000) returns null here: the other host's transmit waits while the
            // transaction lasts.
            Assert.Null(other.Receive(3000));
            // endtransaction answers with an empty response string. Only after this is the waiting
            // transmit let through.
            Assert.Equal("", (string)Ok(holder.Request("""{"action":"endtransaction","id":3}""")));
            // The held request completes once the card is released, with no new send.
            Assert.Equal("9000", (string)Ok(other.Receive())["statusword"]);
        }

        [Fact]
        public void UnknownAction()
        {
            using var host = new LorreLiaHost();
            // The whole reply must equal {"action":"unknown"}, with no id, error or response node.
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse("""{"action":"unknown"}"""), host.Request("""{"action":"nosuch","id":1}""")));
        }

        [Fact]
        public void MissingPayloadFieldIsCode4()
        {
            using var host = new LorreLiaHost();
            var r = host.Request("""{"action":"transmit","id":7,"payload":{}}""");
            // The reply still carries the request's id, 7, next to code 4.
            Assert.Equal((4, 7), ((int)r["error"]["code"], (int)r["id"]));
        }

        [Fact]
        public void UnknownReaderIsCode1()
        {
            using var host = new LorreLiaHost();
            // An unknown reader name gives code 1 instead of a card answer.
            Assert.Equal(1, (int)host.Request("""{"action":"getcardinfo","id":1,"readername":"No Such Reader"}""")["error"]["code"]);
        }

        [Fact]
        public void WrongPinFails()
        {
            CardStandIn.Restart();
            using var host = new LorreLiaHost();
            var r = Pin(host, """{"action":"verifypin","id":1,"payload":{"id":"81","name":"Signature PIN"}}""", "Signature PIN", "111111", "{Return}");
            // The refusal comes back as state failed in a normal answer with error code 0, not as
            // an error.
            Assert.Equal(("failed", "63C2"), ((string)r["state"], (string)r["statusword"]));
        }

        [Fact]
        public void ClosingStdinEndsTheProcess()
        {
            using var host = new LorreLiaHost();
            Ok(host.Request("""{"action":"getversion","id":1}"""));
            // Closing stdin is the only signal. The process must then exit within 10000 ms on its
            // own.
            host.Process.StandardInput.Close();
            Assert.True(host.Process.WaitForExit(10000));
        }
    }
}
