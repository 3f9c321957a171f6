// Stands in for the smart card device: a virtual ISO 7816-4 card that plugs into the vpcd virtual reader of pcscd
// (vsmartcard-vpcd) as its TCP client. Starting it inserts the card, ending it removes the card.
// Usage: dotnet VirtualCard.dll [--port n] [--profile file]   (defaults 35963 and card.profile beside the binary).
// The card's state comes from the profile (its format is described at the top of card.profile) and lives in memory.
// Commands (CLA 00 or 80, bit 10 = command chaining; short and extended APDUs; answers longer than Le come in parts
// announced by 61xx and fetched with GET RESPONSE 00 C0 00 00 Le):
//   A4 SELECT  P1 00 FID (3F00 = MF) | 01 child DF | 02 EF of current DF | 03 parent DF | 04 AID | 08 path from MF
//              | 09 path from current DF;  P2 0C no data, 04 FCP, 00 FCI (= FCP). FCP: 62 { 80 size, 82 descriptor
//              (01 transparent; 04 21 <max record length, 2 bytes> <record count> record EF; 38 DF), 83 FID, 84 AID,
//              8A life cycle, 86 02 <read PIN ref> <update PIN ref> (00 = always) }
//   B0/D6 READ/UPDATE BINARY (P1P2 offset), B2/DC READ/UPDATE RECORD nn 04, E2 APPEND RECORD, 0C ERASE RECORD nn 04
//   (the record becomes empty), E0 CREATE FILE <FCP> in the current DF, E4 DELETE FILE [FID] (no data: current file)
//   20 VERIFY, 24 CHANGE REFERENCE DATA (P1 01: set a transport PIN), 2C RESET RETRY COUNTER (P1 00 PUK||new, 01 PUK)
//   (issue 7: challenge-response keys: 82 EXTERNAL AUTHENTICATE 00 ref <AES-ECB(key, last GET CHALLENGE)>, 24 01 ref
//   <new key> once the key or its PUK is verified; 2C 02 ref <new PIN> once the PIN's unblocking key is authenticated)
//   22 MSE SET 41 B6|B8 <84 keyref [80 algo]>, 2A PSO 9E 9A sign (RSA: PKCS#1 type-1 padding added; EC: r||s),
//   2A PSO 80 86 <00||cryptogram> raw RSA decipher, 46 GENERATE KEY PAIR 00 00 <keyref> (answer 7F49 {81 n, 82 e}
//   or {86 point}), 84 GET CHALLENGE, CA GET DATA 01 01 chip type (ASCII), 01 02 total memory, 01 03 free memory
//   (total minus the sizes of all EFs; 4 bytes big-endian).
//   AA directory listing: 80 AA P1 00 00, P1 01 = DFs, 02 = EFs of the current DF as concatenated FIDs (6A82: none).
// vpcd's power off, power on and reset clear the security state (verified PINs, MSE) and select the MF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

int port = 35963;
string profile = Path.Combine(AppContext.BaseDirectory, "card.profile");
for (int i = 0; i + 1 < args.Length; i += 2)
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--profile") profile = args[i + 1];
var card = new Card(File.ReadAllLines(profile));

TcpClient client;
while (true)
{
    try { client = new TcpClient("127.0.0.1", port); break; }
    catch (SocketException) { Thread.Sleep(200); }
}
void Remove(PosixSignalContext c) { c.Cancel = true; client.Close(); }
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Remove);
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Remove);
bool ready = false;
try
{
    var s = client.GetStream();
    byte[] Read(int n) { var b = new byte[n]; for (int o = 0, r; o < n; o += r) if ((r = s.Read(b, o, n - o)) == 0) return null; return b; }
    void Write(byte[] b) { s.Write(new[] { (byte)(b.Length >> 8), (byte)b.Length }.Concat(b).ToArray()); }
    for (byte[] h; (h = Read(2)) != null;)
    {
        var msg = Read(h[0] << 8 | h[1]);
        if (msg == null) break;
        if (msg.Length == 1 && msg[0] == 4)
        {
            Write(card.Atr);
            if (!ready) { Console.WriteLine("READY"); ready = true; }
        }
        else if (msg.Length == 1 && msg[0] <= 2) card.Reset(); // 0 power off, 1 power on, 2 reset: no answer
        else { Console.WriteLine("APDU " + Convert.ToHexString(msg)); Write(card.Process(msg)); } // shorter than 4 bytes: 6700
    }
}
catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
return 0;

class Node
{
    public ushort Fid; public Node Parent; public byte[] Aid; public bool IsDf; public byte Read, Update, Lcs = 5;
    public List<Node> Children = new(); public byte[] Data; public List<byte[]> Records;
    public int Size => Records == null ? Data.Length : Records.Sum(r => r.Length);
    public Node Child(int fid) => Children.Find(c => c.Fid == fid);
    public IEnumerable<Node> All() => Children.SelectMany(c => c.All()).Prepend(this);
}

class Pin { public byte Ref, Puk; public byte[] Value; public int Max, Tries; public bool Transport, Verified, Cr; }

class Key { public byte Ref, Pin; public AsymmetricAlgorithm Alg; }

class Card
{
    public byte[] Atr;
    byte[] chip = Array.Empty<byte>();
    int memory;
    readonly Node mf = new() { Fid = 0x3F00, IsDf = true };
    readonly List<Pin> pins = new();
    readonly List<Key> keys = new();
    Node df, ef;
    Key sigKey, decKey;
    byte[] pending, challenge;
    readonly List<byte> chain = new();

    public Card(string[] lines)
    {
        df = mf;
        foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
        {
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool IsOpt(string x) => x.IndexOf('=') > 0 && x[..x.IndexOf('=')].All(char.IsAsciiLetterLower);
            var opt = w.Where(IsOpt).ToDictionary(x => x[..x.IndexOf('=')], x => x[(x.IndexOf('=') + 1)..]);
            var plain = w.Where(x => !IsOpt(x)).ToList();
            byte Ref(string name) => opt.TryGetValue(name, out var v) ? Convert.FromHexString(v)[0] : (byte)0;
            switch (w[0])
            {
                case "historical":
                    var hist = Encoding.ASCII.GetBytes(line[10..].Trim());
                    var atr = new byte[] { 0x3B, (byte)(0x80 | hist.Length), 0x80, 0x01 }.Concat(hist).ToList();
                    atr.Add(atr.Skip(1).Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
                    Atr = atr.ToArray();
                    break;
                case "df":
                case "ef":
                    if (w[1] == "3F00") break;
                    var parent = Path(w[1][..w[1].LastIndexOf('/')]);
                    var n = new Node { Fid = Convert.ToUInt16(w[1][(w[1].LastIndexOf('/') + 1)..], 16), Parent = parent, IsDf = w[0] == "df", Read = Ref("read"), Update = Ref("update") };
                    if (opt.TryGetValue("aid", out var aid)) n.Aid = Convert.FromHexString(aid);
                    if (plain.Contains("records")) n.Records = new();
                    else if (!n.IsDf)
                    {
                        var d = Convert.FromHexString(opt.GetValueOrDefault("data", ""));
                        n.Data = new byte[opt.TryGetValue("size", out var size) ? int.Parse(size) : d.Length];
                        d.CopyTo(n.Data, 0);
                    }
                    parent.Children.Add(n);
                    break;
                case "chip": chip = Encoding.ASCII.GetBytes(line[4..].Trim()); break;
                case "memory": memory = int.Parse(w[1]); break;
                case "record": Path(w[1]).Records.Add(Convert.FromHexString(w[2])); break;
                case "pin":
                case "crkey":
                    int tries = int.Parse(opt.GetValueOrDefault("tries", "3"));
                    bool cr = w[0] == "crkey";
                    pins.Add(new Pin { Ref = Convert.FromHexString(w[1])[0], Value = cr ? Convert.FromHexString(w[2]) : Encoding.ASCII.GetBytes(w[2]), Max = tries, Tries = tries, Puk = Ref("puk"), Transport = plain.Contains("transport"), Cr = cr });
                    break;
                case "key":
                    AsymmetricAlgorithm alg = w[2] == "rsa" ? RSA.Create() : ECDsa.Create();
                    alg.ImportPkcs8PrivateKey(Convert.FromBase64String(plain[^1]), out _);
                    keys.Add(new Key { Ref = Convert.FromHexString(w[1])[0], Pin = Ref("pin"), Alg = alg });
                    break;
                default: throw new InvalidDataException("profile: unknown line " + line);
            }
        }
    }

    Node Path(string path) => path.Split('/').Skip(1).Aggregate(mf, (n, f) => n.Child(Convert.ToUInt16(f, 16)) ?? throw new InvalidDataException("profile: no file " + path));

    public void Reset()
    {
        pins.ForEach(p => p.Verified = false);
        df = mf; ef = null; sigKey = decKey = null; pending = challenge = null; chain.Clear();
    }

    static (byte[], int) Sw(int sw) => (null, sw);
    static (byte[], int) Ok(byte[] d) => (d, 0x9000);
    static ushort Fid(byte[] d, int i) => (ushort)(d[i] << 8 | d[i + 1]);
    bool Allowed(byte pinRef) => pinRef == 0 || pins.Find(p => p.Ref == pinRef)?.Verified == true;

    static byte[] Tlv(int tag, byte[] v)
    {
        var b = new List<byte>();
        if (tag > 0xFF) b.Add((byte)(tag >> 8));
        b.Add((byte)tag);
        if (v.Length > 0xFF) b.AddRange(new byte[] { 0x82, (byte)(v.Length >> 8), (byte)v.Length });
        else if (v.Length > 0x7F) b.AddRange(new byte[] { 0x81, (byte)v.Length });
        else b.Add((byte)v.Length);
        return b.Concat(v).ToArray();
    }

    // BER-TLV objects of one level (one-byte tags, as in FCP and CRT templates)
    static Dictionary<int, byte[]> Tlvs(byte[] d)
    {
        var r = new Dictionary<int, byte[]>();
        for (int i = 0; i + 1 < d.Length;)
        {
            int tag = d[i++], len = d[i++];
            if (len == 0x81) len = d[i++];
            else if (len == 0x82) { len = d[i] << 8 | d[i + 1]; i += 2; }
            if (i + len > d.Length) break;
            r[tag] = d[i..(i + len)];
            i += len;
        }
        return r;
    }

    static byte[] Fcp(Node f)
    {
        int rl = f.Records?.Select(r => r.Length).DefaultIfEmpty(0).Max() ?? 0;
        var b = new List<byte>();
        if (!f.IsDf) b.AddRange(Tlv(0x80, new[] { (byte)(f.Size >> 8), (byte)f.Size }));
        b.AddRange(Tlv(0x82, f.IsDf ? new byte[] { 0x38 } : f.Records == null ? new byte[] { 0x01 } : new byte[] { 0x04, 0x21, (byte)(rl >> 8), (byte)rl, (byte)f.Records.Count }));
        b.AddRange(Tlv(0x83, new[] { (byte)(f.Fid >> 8), (byte)f.Fid }));
        if (f.Aid != null) b.AddRange(Tlv(0x84, f.Aid));
        b.AddRange(Tlv(0x8A, new[] { f.Lcs }));
        if (!f.IsDf) b.AddRange(Tlv(0x86, new[] { f.Read, f.Update }));
        return Tlv(0x62, b.ToArray());
    }

    public byte[] Process(byte[] a)
    {
        var (d, ne, ok) = Parse(a);
        (byte[] data, int sw) r;
        if (!ok) r = Sw(0x6700);
        else if ((a[0] & 0x6F) != 0) r = Sw(0x6E00);
        else if ((a[0] & 0x10) != 0) { chain.AddRange(d); r = Sw(0x9000); }
        else
        {
            if (chain.Count > 0) { d = chain.Concat(d).ToArray(); chain.Clear(); }
            if (a[1] != 0xC0) pending = null;
            try { r = Execute(a[1], a[2], a[3], d, ne); }
            catch (Exception) { r = Sw(0x6F00); } // e.g. a malformed TLV: no answer may end the card
        }
        var res = r.data ?? Array.Empty<byte>();
        // An answer is cut to 256 bytes even when the command had no Le field (ne = -1), unlike
        // ISO 7816-4, where an absent Le means no response data is expected. For example, a
        // 300-byte answer with Le 00 gives 256 bytes and 612C.
        if (res.Length > (ne < 0 ? 256 : ne))
        {
            int n = ne < 0 ? 256 : ne;
            pending = res[n..];
            res = res[..n];
            r.sw = 0x6100 | Math.Min(pending.Length, 256) & 0xFF;
        }
        return res.Concat(new[] { (byte)(r.sw >> 8), (byte)r.sw }).ToArray();
    }

    // data and Ne (-1: no Le) of a short or extended command APDU
    static (byte[], int, bool) Parse(byte[] a)
    {
        int n = a.Length;
        if (n < 4) return (null, 0, false);
        if (n == 4) return (Array.Empty<byte>(), -1, true);
        if (n == 5) return (Array.Empty<byte>(), a[4] == 0 ? 256 : a[4], true);
        if (a[4] != 0)
        {
            int lc = a[4];
            if (n != 5 + lc && n != 6 + lc) return (null, 0, false);
            return (a[5..(5 + lc)], n == 5 + lc ? -1 : a[n - 1] == 0 ? 256 : a[n - 1], true);
        }
        if (n < 7) return (null, 0, false);
        if (n == 7) return (Array.Empty<byte>(), (a[5] << 8 | a[6]) is var l && l == 0 ? 65536 : l, true);
        int lce = a[5] << 8 | a[6];
        if (lce == 0 || (n != 7 + lce && n != 9 + lce)) return (null, 0, false);
        int le = n == 7 + lce ? -1 : a[n - 2] << 8 | a[n - 1];
        return (a[7..(7 + lce)], le == 0 ? 65536 : le, true);
    }

    (byte[], int) Execute(byte ins, byte p1, byte p2, byte[] d, int ne)
    {
        switch (ins)
        {
            case 0xA4: return Select(p1, p2, d);
            case 0xB0:
            case 0xD6:
                {
                    if (ef == null) return Sw(0x6986);
                    if (ef.Records != null) return Sw(0x6981);
                    // A set bit 8 in P1 (a short EF identifier in ISO 7816-4) is refused with 6A86
                    // in this stub. Only the currently selected EF can be read or updated, at
                    // offsets up to 7FFF.
                    if ((p1 & 0x80) != 0) return Sw(0x6A86);
                    if (!Allowed(ins == 0xB0 ? ef.Read : ef.Update)) return Sw(0x6982);
                    int off = p1 << 8 | p2;
                    if (ins == 0xD6)
                    {
                        if (d.Length == 0) return Sw(0x6700);
                        if (off + d.Length > ef.Data.Length) return Sw(0x6A84);
                        d.CopyTo(ef.Data, off);
                        return Sw(0x9000);
                    }
                    if (ef.Data.Length == 0 && off == 0) return Ok(ef.Data);
                    if (off >= ef.Data.Length) return Sw(0x6B00);
                    return Ok(ef.Data[off..Math.Min(ef.Data.Length, off + (ne < 0 ? 256 : ne))]);
                }
            case 0xB2:
            case 0xDC:
            case 0xE2:
            case 0x0C:
                {
                    // Only a record number in P1 with P2 04 is accepted, and APPEND RECORD only
                    // with P1P2 00 00. The other record references ISO 7816-4 defines in P2
                    // (first, last, next, previous, or a short EF identifier) give 6A86 in this
                    // stub.
                    if (ins == 0xE2 ? p1 != 0 || p2 != 0 : p2 != 0x04) return Sw(0x6A86);
                    if (ef == null) return Sw(0x6986);
                    if (ef.Records == null) return Sw(0x6981);
                    if (!Allowed(ins == 0xB2 ? ef.Read : ef.Update)) return Sw(0x6982);
                    if (ins == 0xE2)
                    {
                        if (d.Length == 0) return Sw(0x6700);
                        if (ef.Records.Count >= 254) return Sw(0x6A84);
                        ef.Records.Add(d);
                        return Sw(0x9000);
                    }
                    if (p1 == 0 || p1 > ef.Records.Count) return Sw(0x6A83);
                    if (ins == 0xB2) return Ok(ef.Records[p1 - 1]);
                    if (ins == 0xDC && d.Length == 0) return Sw(0x6700);
                    ef.Records[p1 - 1] = ins == 0xDC ? d : Array.Empty<byte>();
                    return Sw(0x9000);
                }
            case 0xE0: return Create(p1, p2, d);
            case 0xE4:
                {
                    if (p1 != 0 || p2 != 0) return Sw(0x6A86);
                    if (d.Length != 0 && d.Length != 2) return Sw(0x6700);
                    var f = d.Length == 2 ? df.Child(Fid(d, 0)) : ef ?? df;
                    if (f == null) return Sw(0x6A82);
                    if (f == mf) return Sw(0x6985);
                    f.Parent.Children.Remove(f);
                    if (f == ef) ef = null;
                    if (f.All().Contains(df)) { df = f.Parent; ef = null; }
                    return Sw(0x9000);
                }
            case 0x20:
            case 0x24:
            case 0x2C:
            case 0x82: return PinCommand(ins, p1, p2, d);
            case 0x22:
                {
                    if (p1 != 0x41 || (p2 != 0xB6 && p2 != 0xB8)) return Sw(0x6A86);
                    var t = Tlvs(d);
                    var kr = t.GetValueOrDefault(0x84) ?? t.GetValueOrDefault(0x83);
                    if (kr == null || kr.Length != 1) return Sw(0x6A80);
                    var k = keys.Find(x => x.Ref == kr[0]);
                    if (k == null) return Sw(0x6A88);
                    if (p2 == 0xB6) sigKey = k; else decKey = k;
                    return Sw(0x9000);
                }
            case 0x2A: return Pso(p1, p2, d);
            case 0x46:
                {
                    if (p1 != 0 || p2 != 0) return Sw(0x6A86);
                    var kr = d.Length == 1 ? d : Tlvs(d).GetValueOrDefault(0x84);
                    if (kr == null || kr.Length != 1) return Sw(0x6A80);
                    var k = keys.Find(x => x.Ref == kr[0]);
                    if (k == null) return Sw(0x6A88);
                    if (!Allowed(k.Pin)) return Sw(0x6982);
                    if (k.Alg is RSA)
                    {
                        var rsa = RSA.Create(k.Alg.KeySize);
                        k.Alg = rsa;
                        var p = rsa.ExportParameters(false);
                        return Ok(Tlv(0x7F49, Tlv(0x81, p.Modulus).Concat(Tlv(0x82, p.Exponent)).ToArray()));
                    }
                    var ec = ECDsa.Create(((ECDsa)k.Alg).ExportParameters(false).Curve);
                    k.Alg = ec;
                    var q = ec.ExportParameters(false).Q;
                    return Ok(Tlv(0x7F49, Tlv(0x86, new byte[] { 0x04 }.Concat(q.X).Concat(q.Y).ToArray())));
                }
            case 0x84:
                if (p1 != 0 || p2 != 0) return Sw(0x6A86);
                return ne < 0 ? Sw(0x6700) : Ok(challenge = RandomNumberGenerator.GetBytes(ne));
            case 0xAA:
                {
                    if ((p1 != 1 && p1 != 2) || p2 != 0) return Sw(0x6A86);
                    var l = df.Children.Where(c => c.IsDf == (p1 == 1)).SelectMany(c => new[] { (byte)(c.Fid >> 8), (byte)c.Fid }).ToArray();
                    return l.Length == 0 ? Sw(0x6A82) : Ok(l);
                }
            case 0xCA:
                {
                    if (p1 != 1 || p2 < 1 || p2 > 3) return Sw(0x6A88);
                    int m = p2 == 2 ? memory : memory - mf.All().Where(f => !f.IsDf).Sum(f => f.Size);
                    return Ok(p2 == 1 ? chip : new[] { (byte)(m >> 24), (byte)(m >> 16), (byte)(m >> 8), (byte)m });
                }
            case 0xC0:
                {
                    if (pending == null) return Sw(0x6985);
                    var r = pending;
                    pending = null;
                    return Ok(r); // Process sends what exceeds Le as the next part
                }
            default: return Sw(0x6D00);
        }
    }

    (byte[], int) Select(byte p1, byte p2, byte[] d)
    {
        // P2 values that ask for the next, last or previous occurrence, which ISO 7816-4 defines
        // for SELECT, are refused with 6A86. An AID prefix therefore always selects the first
        // match in tree order.
        if (p2 != 0x00 && p2 != 0x04 && p2 != 0x0C) return Sw(0x6A86);
        if ((p1 <= 2 && d.Length != 2 && !(p1 == 0 && d.Length == 0)) || ((p1 == 8 || p1 == 9) && (d.Length == 0 || d.Length % 2 != 0)))
            return Sw(0x6700);
        Node f;
        switch (p1)
        {
            case 0:
                if (d.Length == 0) { f = mf; break; }
                int id = Fid(d, 0);
                f = id == 0x3F00 ? mf : df.Fid == id ? df : df.Child(id) ?? (df.Parent?.Fid == id ? df.Parent : df.Parent?.Child(id));
                break;
            case 1:
            case 2:
                f = df.Child(Fid(d, 0));
                if (f != null && f.IsDf != (p1 == 1)) f = null;
                break;
            case 3: f = df.Parent; break;
            case 4: f = d.Length == 0 ? null : mf.All().FirstOrDefault(x => x.Aid != null && x.Aid.Length >= d.Length && x.Aid.Take(d.Length).SequenceEqual(d)); break;
            case 8:
            case 9:
                f = p1 == 8 ? mf : df;
                for (int i = p1 == 8 && Fid(d, 0) == 0x3F00 ? 2 : 0; i < d.Length && f != null; i += 2) f = f.Child(Fid(d, i));
                break;
            default: return Sw(0x6A86);
        }
        if (f == null) return Sw(0x6A82);
        if (f.IsDf) { df = f; ef = null; } else { df = f.Parent; ef = f; }
        return p2 == 0x0C ? Sw(0x9000) : Ok(Fcp(f));
    }

    (byte[], int) Create(byte p1, byte p2, byte[] d)
    {
        if (p1 != 0 || p2 != 0) return Sw(0x6A86);
        var fcp = Tlvs(d).GetValueOrDefault(0x62);
        if (fcp == null) return Sw(0x6A80);
        var t = Tlvs(fcp);
        if (!t.TryGetValue(0x83, out var fid) || fid.Length != 2 || !t.TryGetValue(0x82, out var desc)) return Sw(0x6A80);
        if (df.Child(Fid(fid, 0)) != null || Fid(fid, 0) == 0x3F00) return Sw(0x6A89);
        var sec = t.GetValueOrDefault(0x86) ?? new byte[2];
        var size = t.GetValueOrDefault(0x80) ?? t.GetValueOrDefault(0x81) ?? Array.Empty<byte>();
        var f = new Node
        {
            Fid = Fid(fid, 0), Parent = df, IsDf = desc[0] == 0x38, Aid = t.GetValueOrDefault(0x84),
            Lcs = t.GetValueOrDefault(0x8A)?[0] ?? 5, Read = sec.Length == 2 ? sec[0] : (byte)0, Update = sec.Length == 2 ? sec[1] : (byte)0,
        };
        // Any descriptor whose low three bits are not 01, such as linear fixed or cyclic, becomes
        // a plain list of variable-length records. These files keep no fixed record length or
        // cycling in this stub, the size tag is ignored for them, and Fcp later reports them as 04
        // 21.
        if (!f.IsDf && (desc[0] & 0x07) != 1) f.Records = new();
        else if (!f.IsDf) f.Data = new byte[size.Aggregate(0, (x, b) => x << 8 | b)];
        df.Children.Add(f);
        if (f.IsDf) { df = f; ef = null; } else ef = f;
        return Sw(0x9000);
    }

    // right value: counter reset, verified; wrong value: one try less, 63Cx
    static int Check(Pin p, byte[] v)
    {
        if (v.SequenceEqual(p.Value)) { p.Tries = p.Max; p.Verified = true; return 0x9000; }
        p.Tries--; p.Verified = false;
        return 0x63C0 | Math.Min(p.Tries, 15);
    }

    (byte[], int) PinCommand(byte ins, byte p1, byte p2, byte[] d)
    {
        if (p1 != 0 && !(p1 == 1 && ins != 0x20) && !(p1 == 2 && ins == 0x2C)) return Sw(0x6A86);
        var pin = pins.Find(p => p.Ref == p2);
        if (pin == null) return Sw(0x6A88);
        bool ByPuk() => pins.Find(p => p.Ref == pin.Puk && pin.Puk != 0)?.Verified == true;
        if (ins == 0x82)
        {
            if (!pin.Cr) return Sw(0x6A88);
            if (pin.Tries == 0) return Sw(0x6983);
            if (challenge == null || challenge.Length != 16) return Sw(0x6985);
            using var aes = Aes.Create();
            aes.Key = pin.Value;
            int sw = Check(pin, aes.EncryptEcb(challenge, PaddingMode.None).SequenceEqual(d) ? pin.Value : Array.Empty<byte>());
            challenge = null;
            return Sw(sw);
        }
        if (ins == 0x2C && p1 == 2)
        {
            if (!ByPuk()) return Sw(0x6982);
            if (d.Length == 0) return Sw(0x6700);
            pin.Value = d; pin.Transport = false; pin.Tries = pin.Max;
            return Sw(0x9000);
        }
        if (ins == 0x2C)
        {
            var puk = pins.Find(p => p.Ref == pin.Puk && pin.Puk != 0);
            if (puk == null) return Sw(0x6985);
            if (puk.Tries == 0) return Sw(0x6983);
            int n = puk.Value.Length;
            if (p1 == 0 ? d.Length <= n : d.Length != n) return Sw(0x6700);
            int sw = Check(puk, d[..n]);
            if (sw != 0x9000) return Sw(sw);
            pin.Tries = pin.Max;
            if (p1 == 0) { pin.Value = d[n..]; pin.Transport = false; }
            return Sw(0x9000);
        }
        if (pin.Tries == 0) return Sw(0x6983);
        if (ins == 0x20)
        {
            if (pin.Transport) return Sw(0x6984);
            if (d.Length == 0) return Sw(pin.Verified ? 0x9000 : 0x63C0 | Math.Min(pin.Tries, 15));
            return pin.Cr ? Sw(0x6985) : Sw(Check(pin, d));
        }
        if (p1 == 1)
        {
            if (pin.Cr && !pin.Verified && !ByPuk()) return Sw(0x6982);
            if (!pin.Transport && !pin.Cr) return Sw(0x6985);
            if (d.Length == 0) return Sw(0x6700);
        }
        else
        {
            if (d.Length <= pin.Value.Length) return Sw(0x6700);
            int sw = Check(pin, d[..pin.Value.Length]);
            if (sw != 0x9000) return Sw(sw);
            d = d[pin.Value.Length..];
        }
        pin.Value = d; pin.Transport = false; pin.Tries = pin.Max;
        return Sw(0x9000);
    }

    (byte[], int) Pso(byte p1, byte p2, byte[] d)
    {
        bool sign = p1 == 0x9E && p2 == 0x9A;
        if (!sign && !(p1 == 0x80 && p2 == 0x86)) return Sw(0x6A86);
        var k = sign ? sigKey : decKey;
        if (k == null) return Sw(0x6985);
        if (!Allowed(k.Pin)) return Sw(0x6982);
        if (d.Length == 0) return Sw(0x6700);
        if (k.Alg is ECDsa ec) return sign ? Ok(ec.SignHash(d)) : Sw(0x6985);
        var p = ((RSA)k.Alg).ExportParameters(true);
        int len = p.Modulus.Length;
        byte[] block;
        if (sign)
        {
            if (d.Length > len - 11) return Sw(0x6A80);
            block = new byte[len];
            block[1] = 0x01;
            Array.Fill(block, (byte)0xFF, 2, len - 3 - d.Length);
            d.CopyTo(block, len - d.Length);
        }
        else
        {
            if (d[0] != 0x00 || d.Length - 1 != len) return Sw(0x6A80);
            block = d[1..];
        }
        var m = new BigInteger(block, true, true);
        var mod = new BigInteger(p.Modulus, true, true);
        if (m >= mod) return Sw(0x6A80);
        var r = BigInteger.ModPow(m, new BigInteger(p.D, true, true), mod).ToByteArray(true, true);
        return Ok(new byte[len - r.Length].Concat(r).ToArray());
    }
}
