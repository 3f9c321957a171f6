using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using libCustomUI;
using libCustomUI.Utility;
using libPCSC;
using libSmartCard;
using libSmartCard.Types;

// Runs one job of libCustomUI on the card in the first reader and prints its result, for CertificateManagerTests:
//   load AID FID [RNR] | loadpath PATH | writeexisting CERT AID FID | writenew CERT AID FID
//   import CERT AID FID FIDPUBLIC DELETABLE | importonly CERT AID FID RNR DELETABLE (when it throws: the card free or held) | overwrite AID FID
//   deletefile AID FID | deleterecord AID FID RNR | freekey AID SLOT... | freecert CERT AID SLOT...  (SLOT = pubFID:certFID)
//   cn SUBJECT | pin CONFIGDIR PIN MIN MAX
// CERT is a DER file; prompts come in English (answered by the test with xdotool).
static class Program
{
    [STAThread]
    static int Main(string[] a)
    {
        if (a[0] == "cn") { Console.WriteLine("RESULT " + CertificateManager.getCNFromSubject(a[1])); return 0; }
        if (a[0] == "pin")
        {
            PinVerify v = new PinVerify();
            bool init = v.Init(a[1]);
            PinVerifyReturn r = v.Verify(a[2], int.Parse(a[3]), int.Parse(a[4]), out PinRuleReturnValue rv);
            Console.WriteLine("RESULT " + init + " " + r + " " + rv.Value + " " + (rv.Rule == null ? "-" : rv.Rule.Id.ToString()));
            return 0;
        }
        SmartCard card = new CardFactory().GetSharedCard();
        if (card == null) { Console.WriteLine("NOCARD"); return 2; }
        Languages en = Languages.English;
        switch (a[0])
        {
            case "load": Print(CertificateManager.LoadCert(card, a[1], a[2], a.Length > 3 ? a[3] : "", null)); break;
            case "loadpath": Print(CertificateManager.LoadCert(card, a[1])); break;
            case "certthere": Console.WriteLine("RESULT " + CertificateManager.CertThere(card, a[1], a[2])); break;
            case "writeexisting": Print(CertificateManager.writeCertificateToExistingFile(Cert(a[1]), card, a[2], a[3])); break;
            case "writenew":
                X509Certificate2 c = Cert(a[1]);
                FCP fcp = card.createBinaryFCP((short)c.RawData.Length, (ushort)SBConvert.HexStringToInt(a[3]), 0, LifeCycleStatus.OperationalActivated,
                    InternalFileType.Transparent, false, false, ACL.Certificate_TCOS3);
                Print(CertificateManager.writeCertificateToNewFile(c, card, a[2], a[3], fcp));
                break;
            case "import": Result(CertificateManager.importCert(Cert(a[1]), en, card, a[2], a[3], a[4], "", bool.Parse(a[5]))); break;
            case "importonly":
                try { Result(CertificateManager.importCertonly(Cert(a[1]), en, card, a[2], a[3], a[4], bool.Parse(a[5]))); }
                catch (Exception e) { Console.WriteLine("RESULT " + e.GetType().Name + (CardFree(card.ReaderName) ? " free" : " held")); }
                break;
            case "overwrite": Result(CertificateManager.Overwrite(en, card, a[1], a[2])); break;
            case "deletefile": Result(CertificateManager.DeleteCert(card, new KeyInfo { Aid = a[1], CertificateFile = a[2], CertificateRecord = "" })); break;
            case "deleterecord": Result(CertificateManager.DeleteCert(en, card, a[1], a[2], a[3], false)); break;
            case "freekey": Slot(CertificateManager.getFreeKeySlot(Slots(a[1], a.Skip(2)), card)); break;
            case "freecert": Slot(CertificateManager.getFreeCertSlot(Cert(a[1]), Slots(a[2], a.Skip(3)), card)); break;
            default: Console.WriteLine("UNKNOWN JOB " + a[0]); return 1;
        }
        return 0;
    }

    /// <summary>Whether a second connection to the reader gets the card's answer within 5 s (none while a transaction holds the card).</summary>
    static bool CardFree(string reader)
    {
        var pcsc = new libPCSC.pcscWrapper.pcscWrapperLocal();
        UIntPtr protocol = (UIntPtr)(uint)Protocols.SCARD_PROTOCOL_Tx;
        UIntPtr h = pcsc.Connect(pcsc.EstablishContext(), reader, (UIntPtr)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref protocol);
        return System.Threading.Tasks.Task.Run(() => pcsc.Transmit(h, new byte[] { 0x00, 0xA4, 0x00, 0x0C, 0x02, 0x3F, 0x00 }, protocol)).Wait(5000);
    }

    static X509Certificate2 Cert(string file) { return new X509Certificate2(System.IO.File.ReadAllBytes(file)); }

    static KeyInfo[] Slots(string aid, System.Collections.Generic.IEnumerable<string> slots)
    {
        return slots.Select(s => new KeyInfo { Aid = aid, PublicKeyFile = s.Split(':')[0], CertificateFile = s.Split(':')[1], PublicKeyRecord = "", CertificateRecord = "" }).ToArray();
    }

    static void Slot(KeyInfo k) { Console.WriteLine("RESULT " + (k == null ? "none" : k.PublicKeyFile + ":" + k.CertificateFile)); }

    static void Result(bool b) { Console.WriteLine("RESULT " + b); }

    static void Print(X509Certificate2 c) { Console.WriteLine("RESULT " + (c == null ? "null" : c.Thumbprint + " " + c.Subject)); }

    static void Print(CardResponse r) { Console.WriteLine("RESULT " + r.Success + " " + r.SW.ToString("X4") + " " + r.Info + " " + r.Function); }
}
