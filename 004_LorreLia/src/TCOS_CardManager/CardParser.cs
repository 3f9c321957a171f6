using System.Collections.Generic;
using System.Linq;
using System.Xml;
using libPCSC;
using libSmartCard;

namespace TCOS_CardManager
{
    /// <summary>
    /// Reads the card's file tree into XML: &lt;DF fid aid&gt; holding &lt;EF fid type size&gt; and further DFs. The
    /// children of a DF come from the directory listing 80 AA (P1=01 DFs, P1=02 EFs); with withFileContent an EF
    /// also holds its content (hex), a record EF one &lt;record nr&gt; per record.
    /// </summary>
    public class CardParser
    {
        readonly SmartCard card;
        readonly bool withFileContent;

        public CardParser(SmartCard card, bool withFileContent)
        {
            this.card = card;
            this.withFileContent = withFileContent;
        }

        /// <summary>
        /// Selects DF fid below the DF path visited (FIDs from the MF; empty for "3F00") and returns its node.
        /// </summary>
        public XmlNode getDirectoryNode(string fid, XmlDocument doc, List<string> visited)
        {
            List<string> path = new List<string>(visited) { fid };
            XmlElement node = doc.CreateElement("DF");
            node.SetAttribute("fid", fid);
            byte[] fcp = SelectDF(path);
            byte[] aid = Tag(fcp, 0x84);
            if (aid != null) node.SetAttribute("aid", HelperClass.HexValuesToHexString(aid));
            List<string> dfs = card.ListDirectory(true), efs = card.ListDirectory(false);
            foreach (string ef in efs) node.AppendChild(FileNode(ef, doc));
            foreach (string df in dfs.Where(d => !path.Contains(d)))
            {
                node.AppendChild(getDirectoryNode(df, doc, path));
                SelectDF(path);
            }
            return node;
        }

        byte[] SelectDF(List<string> path)
        {
            byte[] r = path.Count == 1 ? Apdu.Send(card, 0xA4, 0x00, 0x04, HelperClass.HexStringToByte(path[0]), true)
                : Apdu.Send(card, 0xA4, 0x08, 0x04, HelperClass.HexStringToByte(string.Concat(path.Skip(1))), true);
            if (Apdu.SW(r) != unchecked((short)0x9000)) throw new System.Exception("SELECT " + string.Join("/", path) + " failed | SW: " + Apdu.SW(r).ToString("X4"));
            return Apdu.Data(r);
        }

        XmlElement FileNode(string fid, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("EF");
            node.SetAttribute("fid", fid);
            byte[] fcp = Apdu.Data(Apdu.Send(card, 0xA4, 0x02, 0x04, HelperClass.HexStringToByte(fid), true));
            byte[] descriptor = Tag(fcp, 0x82), size = Tag(fcp, 0x80);
            bool records = descriptor != null && (descriptor[0] & 0x07) != 0x01;
            node.SetAttribute("type", records ? "record" : "transparent");
            if (size != null) node.SetAttribute("size", size.Aggregate(0, (n, b) => n << 8 | b).ToString());
            if (!withFileContent) return node;
            if (!records)
            {
                CardResponse content = card.readBinaryFile();
                if (content.Success) node.InnerText = content.ResponseHexString;
                return node;
            }
            for (int nr = 1; nr < 255; nr++)
            {
                CardResponse rec = card.readRecord(nr);
                if (!rec.Success) break;
                XmlElement recNode = doc.CreateElement("record");
                recNode.SetAttribute("nr", nr.ToString());
                recNode.InnerText = rec.ResponseHexString;
                node.AppendChild(recNode);
            }
            return node;
        }

        /// <summary>Value of a tag directly inside an FCP template 62 (short lengths), or null.</summary>
        static byte[] Tag(byte[] fcp, byte tag)
        {
            for (int i = 2; fcp != null && i + 1 < fcp.Length; i += 2 + fcp[i + 1])
                if (fcp[i] == tag) return fcp.Skip(i + 2).Take(fcp[i + 1]).ToArray();
            return null;
        }
    }
}
