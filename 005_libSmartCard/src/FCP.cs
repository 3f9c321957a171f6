using System.Collections.Generic;

namespace libSmartCard.Types
{
    /// <summary>
    /// File control parameters of an EF (ISO 7816-4 template 62): size (80), descriptor (82), FID (83), SFI (88),
    /// life cycle status (8A) and the security attributes (86/8C, kept as TLV bytes).
    /// </summary>
    public class FCP
    {
        public int FileSize { get; set; }
        public byte FileDescriptor { get; set; }
        public ushort FID { get; set; }
        public byte SFI { get; set; }
        public byte LifeCycle { get; set; }
        public byte[] SecurityAttributes { get; set; }

        /// <summary>
        /// Security attributes for certificate files: 86 read-PIN update-PIN, 00 = always (the same on OS versions 2 and 3
        /// of this card).
        /// </summary>
        public static byte[] Attributes(ACL acl)
        {
            return new byte[] { 0x86, 0x02, 0x00, 0x00 };
        }

        /// <summary>
        /// The FCP template for CREATE FILE.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> b = new List<byte> { 0x80, 0x02, (byte)(FileSize >> 8), (byte)FileSize, 0x82, 0x01, FileDescriptor,
                0x83, 0x02, (byte)(FID >> 8), (byte)FID };
            if (SFI != 0) b.AddRange(new byte[] { 0x88, 0x01, SFI });
            if (LifeCycle != 0) b.AddRange(new byte[] { 0x8A, 0x01, LifeCycle });
            if (SecurityAttributes != null) b.AddRange(SecurityAttributes);
            b.InsertRange(0, new byte[] { 0x62, (byte)b.Count });
            return b.ToArray();
        }

        /// <summary>
        /// Parses a SELECT answer. No data (no FCP was returned) gives an empty FCP; data that is no 62 template gives null.
        /// </summary>
        public static FCP Parse(byte[] data)
        {
            FCP f = new FCP();
            if (data == null || data.Length == 0) return f;
            TLVObject t = new TLVObject(data);
            if (t.Tag != 0x62) return null;
            TLVObject o = t.getSubObject(0x80) ?? t.getSubObject(0x81);
            if (o != null) foreach (byte x in o.Value) f.FileSize = (f.FileSize << 8) | x;
            if ((o = t.getSubObject(0x82)) != null && o.Value.Length > 0) f.FileDescriptor = o.Value[0];
            if ((o = t.getSubObject(0x83)) != null && o.Value.Length == 2) f.FID = (ushort)((o.Value[0] << 8) | o.Value[1]);
            if ((o = t.getSubObject(0x88)) != null && o.Value.Length > 0) f.SFI = o.Value[0];
            if ((o = t.getSubObject(0x8A)) != null && o.Value.Length > 0) f.LifeCycle = o.Value[0];
            List<byte> sa = new List<byte>();
            foreach (int tag in new[] { 0x86, 0x8C })
                if ((o = t.getSubObject(tag)) != null) { sa.Add((byte)tag); sa.Add((byte)o.Value.Length); sa.AddRange(o.Value); }
            if (sa.Count > 0) f.SecurityAttributes = sa.ToArray();
            return f;
        }
    }
}
