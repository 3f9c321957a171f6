using System;
using System.Collections.Generic;
using System.Text;
using libPCSC;
using libSmartCard.Types;
using libSmartCard.Utility;

namespace libSmartCard
{
    /// <summary>
    /// What the CardManager CSP pages read and write: files by ID, the directory listing, the OS version and the
    /// CSP (minidriver) application DF 6000 in the MF. Its files: 6001 map file (86-byte records: GUID UTF-16LE 80
    /// bytes, flags 01 valid / 02 default, reserved, signature and key exchange key bits little-endian), 6002 TSEC
    /// file (8 bytes per map record: secret id (key reference), PIN id, algorithm id, key type, associated key,
    /// flags, certificate EF FID), 6003 cache file (cardcf), 6004 card applications (cardapps).
    /// </summary>
    public partial class SmartCard
    {
        public static readonly byte[] CspApplicationFID = { 0x60, 0x00 };
        static readonly byte[] MapFileFID = { 0x60, 0x01 }, TsecFileFID = { 0x60, 0x02 }, CacheFileFID = { 0x60, 0x03 }, AppsFileFID = { 0x60, 0x04 };
        const int MapRecordSize = 86, TsecEntrySize = 8;

        public CardResponse SelectFileByID(byte[] fid) { return SelectFilebyID(fid); }

        /// <summary>READ BINARY of length bytes from offset of the current EF, or of the EF with this SFI (1-30); null on an error.</summary>
        public byte[] ReadBinary(int length, int offset, int sfi)
        {
            CardResponse r = Send(0x00, 0xB0, sfi > 0 ? (byte)(0x80 | sfi) : (byte)(offset >> 8), (byte)offset, null, length);
            return r.Success ? r.Response : null;
        }

        public bool CardPresent { get { return IsValid; } }

        /// <summary>The DFs, then the EFs of the current DF (directory listing 80 AA 01/02 00).</summary>
        public List<FileEntry> GetFileEntriesForCurrentDF()
        {
            List<FileEntry> list = new List<FileEntry>();
            for (byte p1 = 1; p1 <= 2; p1++)
            {
                CardResponse r = Send(0x80, 0xAA, p1, 0x00, null, 0);
                for (int i = 0; r.Success && i + 1 < r.Response.Length; i += 2)
                    list.Add(new FileEntry { MyID = HelperClass.HexValuesToHexString(r.Response, i, 2), MyTag = p1 == 1 ? "DF" : "EF" });
            }
            return list;
        }

        public TCOSVersionNumber TCOSVersionNumber
        {
            get
            {
                int v = getMajorVersion();
                return v == 2 ? TCOSVersionNumber.TCOS_2_0 : v == 3 ? TCOSVersionNumber.TCOS_3_0 : v == 4 ? TCOSVersionNumber.TCOS_4_0 : TCOSVersionNumber.Unknown;
            }
        }

        /// <summary>The containers; without the TSEC file: the map file's records alone (no key, PIN, algorithm or certificate).</summary>
        public MiniDriverContainerInfo[] GetMiniDriverContainers(bool withTsecFile = true) { return GetContainers<MiniDriverContainerInfo>(withTsecFile); }

        public ContainerInfo[] GetContainerInfo() { return GetContainers<ContainerInfo>(); }

        /// <summary>Every slot of the map file (free ones with an empty GUID); empty when there is no CSP application.</summary>
        T[] GetContainers<T>(bool withTsecFile = true) where T : MiniDriverContainerInfo, new()
        {
            List<T> list = new List<T>();
            byte[] map = ReadCspFile(MapFileFID), tsec = (withTsecFile ? ReadCspFile(TsecFileFID) : null) ?? new byte[0];
            for (int i = 0; map != null && (i + 1) * MapRecordSize <= map.Length; i++)
            {
                int o = i * MapRecordSize, t = i * TsecEntrySize;
                T c = new T { Index = i, Guid = Encoding.Unicode.GetString(map, o, 80).TrimEnd('\0'), MapFlags = map[o + 80],
                    SignatureKeySize = map[o + 82] | map[o + 83] << 8, KeyExchangeKeySize = map[o + 84] | map[o + 85] << 8,
                    Application = HelperClass.HexValuesToHexString(CspApplicationFID), CertFile = "" };
                if ((c.MapFlags & 1) == 0) c.Guid = "";
                if (t + TsecEntrySize <= tsec.Length)
                {
                    c.SecretId = tsec[t]; c.PinId = tsec[t + 1]; c.AlgoId = tsec[t + 2]; c.KeyType = tsec[t + 3];
                    c.AssociatedKey = tsec[t + 4]; c.Flags = tsec[t + 5]; c.CertFile = HelperClass.HexValuesToHexString(tsec, t + 6, 2);
                }
                list.Add(c);
            }
            foreach (T c in list)
                if (c.Guid != "" && c.CertFile != "" && SelectFilebyID(HelperClass.HexStringToByte(c.CertFile)).Success)
                    c.HasCertificate = (ReadBinary(1, 0, 0) ?? new byte[1])[0] == 0x30;
            return list.ToArray();
        }

        /// <summary>The DER certificate in the container's certificate EF; null when there is none.</summary>
        public byte[] ReadContainerCertificate(MiniDriverContainerInfo c)
        {
            byte[] d = c.CertFile == "" ? null : ReadCspFile(HelperClass.HexStringToByte(c.CertFile));
            if (d == null || d.Length < 4 || d[0] != 0x30) return null;
            int len = d[1] < 0x80 ? 2 + d[1] : d[1] == 0x81 ? 3 + d[2] : 4 + (d[2] << 8 | d[3]);
            if (len > d.Length) return null;
            byte[] cert = new byte[len];
            Array.Copy(d, cert, len);
            return cert;
        }

        /// <summary>Generates the key pair of the container's secret and enters the container with the GUID in the map file.</summary>
        public CardResponse CreateContainer(MiniDriverContainerInfo c, string guid)
        {
            if (!SelectCsp().Success) return new CardResponse(0x6A, 0x82, null, "No CSP application", "CreateContainer");
            CardResponse r = Send(0x00, 0x46, 0x00, 0x00, new byte[] { c.SecretId }, 0);
            if (!r.Success) return r;
            // 7F49 { 81 modulus ... } (RSA) or { 86 point } (EC)
            byte[] k = r.Response;
            int p = k[2] == 0x82 ? 5 : k[2] == 0x81 ? 4 : 3, tag = k[p], n = k[p + 1], lp = p + 2;
            if (n == 0x81) n = k[lp++]; else if (n == 0x82) { n = k[lp] << 8 | k[lp + 1]; lp += 2; }
            int bits = tag == 0x81 ? (n - (k[lp] == 0 ? 1 : 0)) * 8 : (n - 1) * 4;
            return UpdateCspFile(MapFileFID, m =>
            {
                int o = c.Index * MapRecordSize;
                Array.Clear(m, o, MapRecordSize);
                byte[] g = Encoding.Unicode.GetBytes(guid);
                Array.Copy(g, 0, m, o, Math.Min(78, g.Length));
                m[o + 80] = 0x01;
                m[o + 84] = (byte)bits; m[o + 85] = (byte)(bits >> 8);
                return m;
            });
        }

        /// <summary>Removes the container from the map file, its associated key from the TSEC file and empties its certificate EF.</summary>
        public CardResponse DeleteContainer(MiniDriverContainerInfo c)
        {
            CardResponse r = UpdateCspFile(MapFileFID, m => { Array.Clear(m, c.Index * MapRecordSize, MapRecordSize); return m; });
            if (r.Success) r = UpdateCspFile(TsecFileFID, t => { t[c.Index * TsecEntrySize + 4] = 0; return t; });
            if (r.Success && c.CertFile != "") r = UpdateCspFile(HelperClass.HexStringToByte(c.CertFile), d => new byte[d.Length]);
            return r;
        }

        /// <summary>Marks the container as the default one (map flag 02), and no other.</summary>
        public CardResponse SetDefaultContainer(MiniDriverContainerInfo c)
        {
            return UpdateCspFile(MapFileFID, m =>
            {
                for (int o = 0; o + MapRecordSize <= m.Length; o += MapRecordSize)
                    m[o + 80] = (byte)(o == c.Index * MapRecordSize ? m[o + 80] | 0x02 : m[o + 80] & ~0x02);
                return m;
            });
        }

        /// <summary>Sets the associated key (a key reference, 0 for none) of the container in the TSEC file.</summary>
        public CardResponse SetAssociatedKey(MiniDriverContainerInfo c, byte tag)
        {
            return UpdateCspFile(TsecFileFID, t => { t[c.Index * TsecEntrySize + 4] = tag; return t; });
        }

        /// <summary>VERIFY of the container's PIN with this value (ASCII).</summary>
        public CardResponse VerifyContainerPin(MiniDriverContainerInfo c, string pin)
        {
            return Send(0x00, 0x20, 0x00, c.PinId, Encoding.ASCII.GetBytes(pin));
        }

        /// <summary>Signs with the container's key (MSE SET for signing, PSO COMPUTE DIGITAL SIGNATURE); null on an error.</summary>
        public byte[] SignWithContainerKey(MiniDriverContainerInfo c, byte[] data)
        {
            CardResponse r = MSESet(0, c.SecretId, 0x84, 0x41, 0xB6, false);
            if (r.Success) r = SignData(data, false);
            return r.Success ? r.Response : null;
        }

        /// <summary>Empties the chosen areas of the CSP application: map file, TSEC file, cache file, card applications.</summary>
        public CardResponse ResetCardOS(bool cmap, bool tsec, bool cache, bool cardApps)
        {
            CardResponse r = new CardResponse(0x90, 0x00, null, "9000", "ResetCardOS");
            byte[][] files = { cmap ? MapFileFID : null, tsec ? TsecFileFID : null, cache ? CacheFileFID : null, cardApps ? AppsFileFID : null };
            foreach (byte[] f in files)
                if (f != null && r.Success) r = UpdateCspFile(f, d => new byte[d.Length]);
            return r;
        }

        /// <summary>
        /// Creates the CSP application DF 6000 in the MF: map and TSEC files of this many free container slots, an empty
        /// cache file and the card applications file naming "mscp" (8-byte names).
        /// </summary>
        public CardResponse CreateCspApplication(int slots)
        {
            byte[] apps = new byte[8];
            Encoding.ASCII.GetBytes("mscp").CopyTo(apps, 0);
            ushort Fid(byte[] fid) => (ushort)(fid[0] << 8 | fid[1]);
            CardResponse r = SelectFilebyID(new byte[] { 0x3F, 0x00 });
            if (r.Success) r = createFile(new FCP { FID = Fid(CspApplicationFID), FileDescriptor = 0x38 });
            foreach ((byte[] fid, byte[] data) in new[] { (MapFileFID, new byte[slots * MapRecordSize]), (TsecFileFID, new byte[slots * TsecEntrySize]), (CacheFileFID, new byte[6]), (AppsFileFID, apps) })
            {
                if (r.Success) r = createFile(new FCP { FileSize = data.Length, FID = Fid(fid), FileDescriptor = (byte)InternalFileType.Transparent });
                if (r.Success) r = writeBinaryFile(data);
            }
            return r;
        }

        CardResponse SelectCsp() { return SelectFilePath(HelperClass.HexValuesToHexString(CspApplicationFID)); }

        byte[] ReadCspFile(byte[] fid)
        {
            CardResponse r = SelectCsp();
            if (r.Success) r = SelectFilebyID(fid);
            if (r.Success) r = readBinaryFile();
            return r.Success ? r.Response : null;
        }

        CardResponse UpdateCspFile(byte[] fid, Func<byte[], byte[]> change)
        {
            byte[] d = ReadCspFile(fid);
            return d == null ? new CardResponse(0x6A, 0x82, null, "6A82", "UpdateCspFile") : writeBinaryFile(change(d));
        }
    }
}
