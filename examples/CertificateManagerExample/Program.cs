using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using libCustomUI;
using libPCSC;
using libSmartCard;

// Example of libCustomUI's CertificateManager on a card (the stand-in's card.profile):
//   1. loads the card's certificate (application D27600006601, EF C000) with LoadCert;
//   2. looks for the free certificate slot whose public key on the card belongs to the certificate file given
//      (key slots of application D27600009843455254: public key EF 43n1, certificate EF 43n2);
//   3. writes the certificate there with importCertonly and prints what LoadCert reads back.
// Usage: mono CertificateManagerExample.exe <certificate.cer (DER)>
static class Program
{
    static int Main(string[] args)
    {
        SmartCard card = new CardFactory().GetSharedCard();
        if (card == null) { Console.WriteLine("No card in any reader."); return 1; }
        Console.WriteLine("Card: " + card.getCardType());

        X509Certificate2 onCard = CertificateManager.LoadCert(card, "D27600006601", "C000");
        Console.WriteLine("Certificate on the card: " + (onCard == null ? "none" : CertificateManager.getCNFromSubject(onCard.Subject) + " (" + onCard.Thumbprint + ")"));
        if (args.Length == 0) return 0;

        const string aid = "D27600009843455254";
        X509Certificate2 cert = new X509Certificate2(File.ReadAllBytes(args[0]));
        KeyInfo[] slots = new KeyInfo[3];
        for (int n = 0; n < slots.Length; n++)
            slots[n] = new KeyInfo { Aid = aid, PublicKeyFile = "43" + n + "1", CertificateFile = "43" + n + "2", PublicKeyRecord = "", CertificateRecord = "" };
        KeyInfo slot = CertificateManager.getFreeCertSlot(cert, slots, card);
        if (slot == null) { Console.WriteLine("No free certificate slot holds the key of " + cert.Subject); return 2; }

        bool ok = CertificateManager.importCertonly(cert, Languages.English, card, aid, slot.CertificateFile, "", false);
        X509Certificate2 back = CertificateManager.LoadCert(card, aid, slot.CertificateFile);
        Console.WriteLine("Written to EF " + slot.CertificateFile + ": " + ok);
        Console.WriteLine("Read back: " + (back == null ? "none" : back.Subject + " (" + back.Thumbprint + ")"));
        return ok && back != null && back.Thumbprint == cert.Thumbprint ? 0 : 3;
    }
}
