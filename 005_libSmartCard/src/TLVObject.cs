using System.Collections.Generic;

namespace libSmartCard
{
    /// <summary>
    /// A BER-TLV object (ISO 7816-4 / ASN.1 BER): tag, value and, for constructed tags, the objects inside.
    /// Data that is no TLV gives Tag 0, Value null and no sub-objects; bytes after the first object are ignored.
    /// </summary>
    public class TLVObject
    {
        private readonly List<TLVObject> subObjects = new List<TLVObject>();

        public int Tag { get; private set; }
        public byte[] Value { get; private set; }

        public TLVObject(byte[] data)
        {
            int pos = 0;
            TLVObject first = Read(data, ref pos, data.Length);
            if (first == null) return;
            Tag = first.Tag; Value = first.Value; subObjects = first.subObjects;
        }

        private TLVObject() { }

        /// <summary>
        /// The first object with this tag inside this one (searched depth first), or null.
        /// </summary>
        public TLVObject getSubObject(int tag)
        {
            foreach (TLVObject o in subObjects)
            {
                if (o.Tag == tag) return o;
                TLVObject inner = o.getSubObject(tag);
                if (inner != null) return inner;
            }
            return null;
        }

        private static TLVObject Read(byte[] d, ref int pos, int end)
        {
            if (pos >= end) return null;
            TLVObject o = new TLVObject();
            bool constructed = (d[pos] & 0x20) != 0;
            o.Tag = d[pos];
            if ((d[pos++] & 0x1F) == 0x1F)
                do { if (pos >= end || o.Tag > 0xFFFFFF) return null; o.Tag = (o.Tag << 8) | d[pos]; } while ((d[pos++] & 0x80) != 0);
            if (pos >= end) return null;
            int len = d[pos++];
            if (len > 0x80 && len <= 0x84)
            {
                int n = len - 0x80;
                for (len = 0; n > 0; n--) { if (pos >= end) return null; len = (len << 8) | d[pos++]; }
            }
            else if (len >= 0x80) return null;
            if (len < 0 || len > end - pos) return null;
            o.Value = new byte[len];
            System.Array.Copy(d, pos, o.Value, 0, len);
            if (constructed)
            {
                int p = pos;
                while (p < pos + len)
                {
                    TLVObject sub = Read(d, ref p, pos + len);
                    if (sub == null) { o.subObjects.Clear(); break; }
                    o.subObjects.Add(sub);
                }
            }
            pos += len;
            return o;
        }
    }
}
