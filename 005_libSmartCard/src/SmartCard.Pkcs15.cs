using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using libPCSC;
using libSmartCard.Types;

namespace libSmartCard
{
    /// <summary>An entry of a PKCS#15 directory file (PrKDF, CDF, AODF): its label and its encoding in that file.</summary>
    public class PKCS15Object
    {
        public string Label { get; set; }
        public byte[] ID { get; set; }
        internal byte[] Encoded;
    }

    /// <summary>A private key (PrKDF): type 0 RSA, 1 EC; size in bits; usage flags as names.</summary>
    public class PKCS15Key : PKCS15Object
    {
        public string SubjectDN { get; set; }
        public int KeyType { get; set; }
        public int Size { get; set; }
        public string Usage { get; set; }
        public byte[] AuthID { get; set; }
    }

    /// <summary>An X.509 certificate (CDF) and the file it is read from.</summary>
    public class PKCS15Certificate : PKCS15Object
    {
        public string SubjectDN { get; set; }
        public string IssuerDN { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public X509Certificate2 Certificate { get; set; }
        public byte[] Path { get; set; }
    }

    public class PKCS15CommonAuthData
    {
        public byte[] AuthID { get; set; }
    }

    /// <summary>An authentication object (AODF).</summary>
    public class PKCS15Authenticator : PKCS15Object
    {
        public PKCS15CommonAuthData CommonData { get; set; } = new PKCS15CommonAuthData();
    }

    /// <summary>A PIN or PUK (AODF); PukAuthId is the AuthID of the object that unblocks it (empty for none).</summary>
    public class PKCS15Pin : PKCS15Authenticator
    {
        public int StoredLength { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public byte[] PukAuthId { get; set; } = new byte[0];
        public int PinReference { get; set; }
        public string Flags { get; set; }
        public bool IsPuk { get; set; }
    }

    /// <summary>
    /// PKCS#15 on the card: the applications listed in EF.DIR (2F00), their EF.ODF (5031), EF.TokenInfo (5032) and the
    /// directory files the ODF points to, read as DER; creating an application; deleting a certificate.
    /// </summary>
    public partial class SmartCard
    {
        /// <summary>The AID a new PKCS#15 application gets.</summary>
        public const string SPARKAID = "D27600006601";

        static readonly string[] KeyUsageNames = { "encrypt", "decrypt", "sign", "signRecover", "wrap", "unwrap", "verify", "verifyRecover", "derive", "nonRepudiation" };
        static readonly string[] PinFlagNames = { "case-sensitive", "local", "change-disabled", "unblock-disabled", "initialized", "needs-padding", "unblockingPin", "soPin" };
        static readonly string[] TokenFlagNames = { "readonly", "loginRequired", "prnGeneration", "eidCompliant" };
        static Asn1Tag Ctx(int n) { return new Asn1Tag(TagClass.ContextSpecific, n, true); }

        /// <summary>The applications of EF.DIR that have an EF.ODF (AID as hex, Name = label); empty without EF.DIR.</summary>
        public List<Applications> getPKCS15AppInCardApps() { return Pkcs15Transaction(AppsInEfDir, e => new List<Applications>()); }

        List<Applications> AppsInEfDir()
        {
            List<Applications> apps = new List<Applications>();
            if (!Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 }).Success || !SelectFilebyID(new byte[] { 0x2F, 0x00 }).Success) return apps;
            List<TLVObject> dir = Entries(ReadCurrentFile()).Select(e => new TLVObject(e)).Where(t => t.Tag == 0x61 && t.getSubObject(0x4F) != null).ToList();
            foreach (TLVObject t in dir)
            {
                byte[] aid = t.getSubObject(0x4F).Value, label = t.getSubObject(0x50)?.Value;
                if (SelectApplicationbyAppID(aid).Success && SelectFilebyID(new byte[] { 0x50, 0x31 }).Success)
                    apps.Add(new Applications { AID = HelperClass.HexValuesToHexString(aid), Name = label == null ? "" : Encoding.UTF8.GetString(label) });
            }
            return apps;
        }

        public List<PKCS15Object> GetPkcs15Keys(Applications app)
        {
            return Pkcs15Transaction(() => ReadDirectory(app, 0, (o, tag) =>
            {
                PKCS15Key k = new PKCS15Key { KeyType = tag == Asn1Tag.Sequence ? 0 : 1 };
                AsnReader cls = Common(o, k, out byte[] authId);
                k.AuthID = authId;
                k.ID = cls.ReadOctetString();
                k.Usage = Flags(cls.ReadBitString(out _), KeyUsageNames);
                if (o.PeekTag().HasSameClassAndValue(Ctx(0)))
                {
                    AsnReader sub = o.ReadSequence(Ctx(0)).ReadSequence();
                    if (sub.HasData && sub.PeekTag() == Asn1Tag.Sequence) k.SubjectDN = new X500DistinguishedName(sub.ReadEncodedValue().ToArray()).Name;
                }
                AsnReader type = o.ReadSequence(Ctx(1)).ReadSequence();
                type.ReadEncodedValue();
                if (type.HasData && type.PeekTag() == Asn1Tag.Integer && type.TryReadInt32(out int size)) k.Size = size;
                return k;
            }), e => new List<PKCS15Object>());
        }

        public List<PKCS15Object> GetPkcs15Certificates(Applications app) { return Pkcs15Transaction(() => Certificates(app), e => new List<PKCS15Object>()); }

        List<PKCS15Object> Certificates(Applications app)
        {
            List<PKCS15Object> certs = ReadDirectory(app, 4, (o, tag) =>
            {
                PKCS15Certificate c = new PKCS15Certificate();
                c.ID = Common(o, c, out _).ReadOctetString();
                if (o.PeekTag().HasSameClassAndValue(Ctx(0))) o.ReadEncodedValue();
                AsnReader value = o.ReadSequence(Ctx(1)).ReadSequence();
                if (value.PeekTag() == Asn1Tag.Sequence) c.Path = value.ReadSequence().ReadOctetString();
                return c;
            });
            // only certificates in a file of their own (a Path) are read
            foreach (PKCS15Certificate c in certs.Cast<PKCS15Certificate>().ToList())
            {
                CardResponse r = c.Path == null ? null : SelectPkcs15Path(c.Path);
                if (r != null && r.Success) r = readBinaryFile();
                if (r == null || !r.Success || r.Response.Length == 0 || r.Response[0] != 0x30) { certs.Remove(c); continue; }
                try { c.Certificate = new X509Certificate2(new AsnReader(r.Response, AsnEncodingRules.BER).ReadEncodedValue().ToArray()); }
                catch (Exception e) when (e is CryptographicException || e is AsnContentException) { certs.Remove(c); continue; }
                c.SubjectDN = c.Certificate.Subject;
                c.IssuerDN = c.Certificate.Issuer;
                c.NotBefore = c.Certificate.NotBefore;
                c.NotAfter = c.Certificate.NotAfter;
            }
            return certs;
        }

        public List<PKCS15Object> GetPkcs15Pins(Applications app)
        {
            return Pkcs15Transaction(() => ReadDirectory(app, 8, (o, tag) =>
            {
                if (tag != Asn1Tag.Sequence) return null;
                PKCS15Pin p = new PKCS15Pin();
                p.CommonData.AuthID = Common(o, p, out byte[] puk).ReadOctetString();
                p.PukAuthId = puk ?? new byte[0];
                AsnReader a = o.ReadSequence(Ctx(1)).ReadSequence();
                p.Flags = Flags(a.ReadBitString(out _), PinFlagNames);
                p.IsPuk = p.Flags.Contains("unblockingPin");
                a.ReadEnumeratedBytes();
                a.TryReadInt32(out int n);
                p.MinLength = n;
                a.TryReadInt32(out n);
                p.StoredLength = n;
                if (a.HasData && a.PeekTag() == Asn1Tag.Integer && a.TryReadInt32(out n)) p.MaxLength = n;
                if (a.HasData && a.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)) && a.TryReadInt32(out n, new Asn1Tag(TagClass.ContextSpecific, 0)))
                    p.PinReference = n & 0xFF;
                return p;
            }), e => new List<PKCS15Object>());
        }

        /// <summary>EF.TokenInfo: label, manufacturer, token flags (names) and serial number (hex); null when unreadable.</summary>
        public void GetPkcs15TokenInfo(Applications app, out string label, out string manufacturer, out string flags, out string serialNumber)
        {
            string[] v = Pkcs15Transaction(() =>
            {
                string[] f = new string[4];
                if (app == null || !SelectApplicationbyAppID(app.AID).Success || !SelectFilebyID(new byte[] { 0x50, 0x32 }).Success) return f;
                CardResponse r = readBinaryFile();
                if (!r.Success) return f;
                AsnReader t = new AsnReader(r.Response, AsnEncodingRules.BER).ReadSequence();
                t.ReadEncodedValue();
                f[3] = HelperClass.HexValuesToHexString(t.ReadOctetString());
                if (t.PeekTag() == new Asn1Tag(UniversalTagNumber.UTF8String)) f[1] = t.ReadCharacterString(UniversalTagNumber.UTF8String);
                if (t.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
                    f[0] = t.ReadCharacterString(UniversalTagNumber.UTF8String, new Asn1Tag(TagClass.ContextSpecific, 0));
                f[2] = Flags(t.ReadBitString(out _), TokenFlagNames);
                return f;
            }, e => new string[4]);
            label = v[0]; manufacturer = v[1]; flags = v[2]; serialNumber = v[3];
        }

        /// <summary>
        /// Creates a PKCS#15 application: DF 5015 in the MF with this AID, its EF.ODF, EF.TokenInfo (serial number from
        /// EF.GDO, the label given) and empty AODF 4F01, PrKDF 4F02, CDF 4F03, and an entry in EF.DIR (made if missing).
        /// </summary>
        public CardResponse CreatePkcs15Application(string aidHex, string label)
        {
            return Pkcs15Transaction(() => CreateApplication(aidHex, label), e => new CardResponse(0x6F, 0x00, null, e.Message, "CreatePkcs15Application"));
        }

        CardResponse CreateApplication(string aidHex, string label)
        {
            byte[] aid = HelperClass.HexStringToByte(aidHex), serial;
            try { serial = HelperClass.HexStringToByte(getCardNumber()); } catch (InvalidOperationException) { serial = new byte[0]; }
            CardResponse r = Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 });
            if (!r.Success) return r;
            List<byte> df = new List<byte> { 0x82, 0x01, 0x38, 0x83, 0x02, 0x50, 0x15, 0x84, (byte)aid.Length };
            df.AddRange(aid);
            df.InsertRange(0, new byte[] { 0x62, (byte)df.Count });
            if (!(r = Send(0x00, 0xE0, 0x00, 0x00, df.ToArray())).Success) return r;
            AsnWriter odf = new AsnWriter(AsnEncodingRules.DER);
            foreach (int[] e in new[] { new[] { 0, 0x4F02 }, new[] { 4, 0x4F03 }, new[] { 8, 0x4F01 } })
                using (odf.PushSequence(Ctx(e[0])))
                using (odf.PushSequence())
                    odf.WriteOctetString(new byte[] { (byte)(e[1] >> 8), (byte)e[1] });
            AsnWriter info = new AsnWriter(AsnEncodingRules.DER);
            using (info.PushSequence())
            {
                info.WriteInteger(0);
                info.WriteOctetString(serial);
                info.WriteCharacterString(UniversalTagNumber.UTF8String, getCardType());
                info.WriteCharacterString(UniversalTagNumber.UTF8String, label, new Asn1Tag(TagClass.ContextSpecific, 0));
                info.WriteBitString(new byte[] { 0x40 }, 6);
            }
            foreach (var f in new[] { Tuple.Create((ushort)0x5031, odf.Encode(), 64), Tuple.Create((ushort)0x5032, info.Encode(), 128),
                Tuple.Create((ushort)0x4F01, new byte[0], 512), Tuple.Create((ushort)0x4F02, new byte[0], 512), Tuple.Create((ushort)0x4F03, new byte[0], 512) })
            {
                if (!(r = createFile(new FCP { FileSize = f.Item3, FID = f.Item1, FileDescriptor = (byte)InternalFileType.Transparent, SecurityAttributes = new byte[] { 0x86, 0x02, 0x00, 0x00 } })).Success) return r;
                if (f.Item2.Length > 0 && !(r = writeBinaryFile(f.Item2)).Success) return r;
            }
            List<byte> entry = new List<byte> { 0x4F, (byte)aid.Length };
            entry.AddRange(aid);
            byte[] name = Encoding.UTF8.GetBytes(label);
            entry.AddRange(new byte[] { 0x50, (byte)name.Length });
            entry.AddRange(name);
            entry.AddRange(new byte[] { 0x51, 0x04, 0x3F, 0x00, 0x50, 0x15 });
            entry.InsertRange(0, new byte[] { 0x61, (byte)entry.Count });
            Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 });
            if (!SelectFilebyID(new byte[] { 0x2F, 0x00 }).Success)
                if (!(r = createFile(new FCP { FileSize = 256, FID = 0x2F00, FileDescriptor = (byte)InternalFileType.Transparent, SecurityAttributes = new byte[] { 0x86, 0x02, 0x00, 0x00 } })).Success) return r;
            List<byte> dir = new List<byte>();
            foreach (byte[] e in Entries(ReadCurrentFile())) dir.AddRange(e);
            dir.AddRange(entry);
            return writeBinaryFile(dir.ToArray());
        }

        /// <summary>Removes the certificate's entry from its CDF (the rest moved up, zeros after) and deletes its file.</summary>
        public CardResponse DeletePkcs15Certificate(Applications app, PKCS15Certificate cert)
        {
            return Pkcs15Transaction(() => DeleteCertificate(app, cert), e => new CardResponse(0x6F, 0x00, null, e.Message, "DeletePkcs15Certificate"));
        }

        CardResponse DeleteCertificate(Applications app, PKCS15Certificate cert)
        {
            CardResponse r = new CardResponse(0x6A, 0x82, null, "No such certificate", "DeletePkcs15Certificate");
            foreach (byte[] cdf in OdfPaths(app, 4))
            {
                if (!SelectPkcs15Path(cdf).Success) continue;
                byte[] data = ReadCurrentFile();
                List<byte[]> entries = Entries(data);
                if (entries.RemoveAll(e => e.SequenceEqual(cert.Encoded)) == 0) continue;
                byte[] rest = new byte[data.Length];
                entries.SelectMany(e => e).ToArray().CopyTo(rest, 0);
                if (!(r = writeBinaryFile(rest)).Success) return r;
                if (cert.Path != null && (r = SelectPkcs15Path(cert.Path)).Success) r = deleteFile();
                return r;
            }
            return r;
        }

        /// <summary>
        /// Runs a PKCS#15 operation in one PC/SC transaction; a PC/SC failure (e.g. the card was removed) or data that is
        /// no valid DER or certificate gives failed's result.
        /// </summary>
        T Pkcs15Transaction<T>(Func<T> op, Func<Exception, T> failed)
        {
            try
            {
                BeginTransaction();
                try { return op(); }
                finally { EndTransaction(); }
            }
            catch (Exception e) when (e is InvalidOperationException || e is AsnContentException || e is CryptographicException) { return failed(e); }
        }

        /// <summary>Selects a PKCS#15 path: from the MF when it starts with 3F00, else from the application's DF.</summary>
        CardResponse SelectPkcs15Path(byte[] path)
        {
            if (path.Length >= 2 && path[0] == 0x3F && path[1] == 0x00)
                return path.Length == 2 ? SelectFilebyID(path) : Send(0x00, 0xA4, 0x08, 0x0C, path.Skip(2).ToArray());
            return path.Length == 2 ? SelectFilebyID(path) : Send(0x00, 0xA4, 0x09, 0x0C, path);
        }

        /// <summary>The current EF: a transparent EF whole, or a record EF's records one after the other.</summary>
        byte[] ReadCurrentFile()
        {
            CardResponse r = readBinaryFile();
            if (r.Success) return r.Response;
            List<byte> all = new List<byte>();
            for (int i = 1; r.SW == 0x6981 && i < 255 && (r = readRecord(i)).Success; i++) all.AddRange(r.Response);
            return all.ToArray();
        }

        /// <summary>The encoded DER objects of a file, up to the first padding byte (00 or FF) or the first bytes that are no DER.</summary>
        static List<byte[]> Entries(byte[] data)
        {
            List<byte[]> l = new List<byte[]>();
            try
            {
                for (int off = 0; off < data.Length && data[off] != 0x00 && data[off] != 0xFF;)
                {
                    byte[] e = new AsnReader(new ReadOnlyMemory<byte>(data, off, data.Length - off), AsnEncodingRules.BER).ReadEncodedValue().ToArray();
                    l.Add(e);
                    off += e.Length;
                }
            }
            catch (AsnContentException) { } // no DER after this point: the objects before it
            return l;
        }

        /// <summary>The paths of the directory files of one kind (ODF tag: 0 PrKDF, 4 CDF, 8 AODF); the application is selected.</summary>
        List<byte[]> OdfPaths(Applications app, int kind)
        {
            List<byte[]> paths = new List<byte[]>();
            if (app == null || !SelectApplicationbyAppID(app.AID).Success || !SelectFilebyID(new byte[] { 0x50, 0x31 }).Success) return paths;
            foreach (byte[] e in Entries(ReadCurrentFile()))
            {
                AsnReader o = new AsnReader(e, AsnEncodingRules.BER);
                if (!o.PeekTag().HasSameClassAndValue(Ctx(kind))) continue;
                AsnReader p = o.ReadSequence(Ctx(kind));
                if (p.PeekTag() == Asn1Tag.Sequence) paths.Add(p.ReadSequence().ReadOctetString());
            }
            return paths;
        }

        /// <summary>Every object of the directory files of one kind, parsed by parse (null or malformed skips an object).</summary>
        List<PKCS15Object> ReadDirectory(Applications app, int kind, Func<AsnReader, Asn1Tag, PKCS15Object> parse)
        {
            List<PKCS15Object> list = new List<PKCS15Object>();
            foreach (byte[] path in OdfPaths(app, kind))
            {
                if (!SelectPkcs15Path(path).Success) continue;
                foreach (byte[] e in Entries(ReadCurrentFile()))
                {
                    AsnReader r = new AsnReader(e, AsnEncodingRules.BER);
                    Asn1Tag tag = r.PeekTag();
                    PKCS15Object o;
                    try { o = parse(r.ReadSequence(tag), tag); } catch (AsnContentException) { continue; } // an object of another form
                    if (o == null) continue;
                    o.Encoded = e;
                    list.Add(o);
                }
            }
            return list;
        }

        /// <summary>Reads CommonObjectAttributes (label, flags, authId) into o; returns the class attributes.</summary>
        static AsnReader Common(AsnReader o, PKCS15Object obj, out byte[] authId)
        {
            AsnReader c = o.ReadSequence();
            authId = null;
            if (c.HasData && c.PeekTag() == new Asn1Tag(UniversalTagNumber.UTF8String)) obj.Label = c.ReadCharacterString(UniversalTagNumber.UTF8String);
            if (c.HasData && c.PeekTag() == new Asn1Tag(UniversalTagNumber.BitString)) c.ReadBitString(out _);
            if (c.HasData && c.PeekTag() == new Asn1Tag(UniversalTagNumber.OctetString)) authId = c.ReadOctetString();
            return o.ReadSequence();
        }

        /// <summary>The names of the bits set in a BIT STRING (bit 0 is the first bit).</summary>
        static string Flags(byte[] bits, string[] names)
        {
            return string.Join(", ", names.Where((n, i) => i / 8 < bits.Length && (bits[i / 8] & (0x80 >> (i % 8))) != 0));
        }
    }
}
