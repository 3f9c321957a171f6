using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using libPCSC;
using libPCSC.pcscWrapper;

namespace libSmartCard
{
    /// <summary>
    /// A card connected (shared) in one reader. Every operation is an ISO 7816-4 APDU sent through IpcscWrapper;
    /// other files of this assembly add commands built on Send.
    /// </summary>
    public partial class SmartCard
    {
        internal readonly IpcscWrapper pcsc;
        internal readonly UIntPtr hContext;
        internal readonly string readerName;
        internal UIntPtr hCard;
        private UIntPtr protocol;
        private byte[] atr;
        private int transactions;
        private string cardNumber, lastAid;

        internal SmartCard(IpcscWrapper wrapper, UIntPtr context, string reader)
        {
            pcsc = wrapper;
            hContext = context;
            readerName = reader;
            Connect();
        }

        private void Connect()
        {
            protocol = (UIntPtr)Protocols.SCARD_PROTOCOL_Tx;
            hCard = pcsc.Connect(hContext, readerName, (UIntPtr)SCARD_ShareMode.SCARD_SHARE_SHARED, ref protocol);
            atr = ((readerChange)pcsc.getReaderState(hContext, readerName)).Atr;
            transactions = 0;
        }

        /// <summary>Sends a raw C-APDU; returns the R-APDU with SW1 SW2. Throws on a PC/SC failure.</summary>
        public byte[] Transmit(byte[] commandApdu)
        {
            byte[] r = pcsc.Transmit(hCard, commandApdu, protocol);
            if (r.Length < 2) throw new InvalidOperationException("The card gave no status word.");
            Logger?.Log(commandApdu, r);
            return r;
        }

        /// <summary>
        /// Builds and sends one command (short APDU, extended when data > 255 bytes or le > 256 and ExtendedLength); le -1: no Le,
        /// 0: Le=00 (up to 256, or 65536 in an extended APDU). Answers 61xx are collected with GET RESPONSE,
        /// 6Cxx repeats the command with Le=xx.
        /// </summary>
        internal CardResponse Send(byte cla, byte ins, byte p1, byte p2, byte[] data = null, int le = -1, [CallerMemberName] string function = null)
        {
            CardResponse chained = ExtendedLength ? null : ShortOnly(cla, ins, p1, p2, ref data, ref le, function);
            if (chained != null) return chained;
            bool ext = (data != null && data.Length > 255) || le > 256;
            List<byte> c = new List<byte> { cla, ins, p1, p2 };
            if (data != null && data.Length > 0)
            {
                if (ext) c.AddRange(new byte[] { 0, (byte)(data.Length >> 8) });
                c.Add((byte)data.Length);
                c.AddRange(data);
            }
            if (le >= 0)
            {
                if (ext && c.Count == 4) c.Add(0);
                if (ext) c.Add((byte)(le >> 8));
                c.Add((byte)le);
            }
            byte[] cmd = c.ToArray(), r = Transmit(cmd);
            List<byte> answer = new List<byte>();
            while (true)
            {
                byte sw1 = r[r.Length - 2], sw2 = r[r.Length - 1];
                for (int i = 0; i < r.Length - 2; i++) answer.Add(r[i]);
                if (sw1 == 0x6C && le >= 0 && !ext) { cmd[cmd.Length - 1] = sw2; answer.Clear(); r = Transmit(cmd); }
                else if (sw1 == 0x61) r = Transmit(new byte[] { 0x00, 0xC0, 0x00, 0x00, sw2 });
                else return new CardResponse(sw1, sw2, answer.ToArray(), HelperClass.HexValuesToHexString(r, r.Length - 2, 2), function);
            }
        }

        /// <summary>Begins a PC/SC transaction; nested calls only count.</summary>
        public void BeginTransaction()
        {
            if (transactions == 0)
            {
                uint rc = (uint)pcsc.BeginTransAction(hCard);
                if (rc != 0) throw new InvalidOperationException("SCardBeginTransaction: 0x" + rc.ToString("X8"));
            }
            transactions++;
        }

        /// <summary>Ends the outermost transaction; does nothing when none is open.</summary>
        public void EndTransaction()
        {
            if (transactions == 0) return;
            if (--transactions == 0) pcsc.EndTransAction(hCard, (UIntPtr)SCARD_Disposition.SCARD_LEAVE_CARD);
        }

        /// <summary>Disconnects and connects again to the same reader; false when that fails.</summary>
        public bool Reconnect()
        {
            try
            {
                pcsc.Disconnect(hCard, (UIntPtr)SCARD_Disposition.SCARD_LEAVE_CARD);
                Connect();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>True while the card is still in the reader and the handle usable.</summary>
        internal bool IsValid { get { return pcsc.IsValidContext(hContext, hCard) != UIntPtr.Zero; } }

        public string getATRAsString() { return HelperClass.HexValuesToHexString(atr); }

        /// <summary>The reader the card is in.</summary>
        public string ReaderName { get { return readerName; } }

        /// <summary>The ATR's historical bytes as text, "NAME major.minor".</summary>
        public string getCardType()
        {
            int k = atr[1] & 0x0F, p = 1;
            byte y = atr[1];
            while (true)
            {
                for (int b = 0x10; b <= 0x80; b <<= 1) if ((y & b) != 0) p++;
                if ((y & 0x80) == 0) break;
                y = atr[p];
            }
            return Encoding.ASCII.GetString(atr, p + 1, Math.Min(k, atr.Length - p - 1)).Trim('\0', ' ');
        }

        /// <summary>The OS major version from the card type ("VCARD 3.0" gives 3); 0 when there is none.</summary>
        public int getMajorVersion()
        {
            string t = getCardType();
            string v = t.Substring(t.LastIndexOf(' ') + 1).Split('.')[0];
            int n;
            return int.TryParse(v, out n) ? n : 0;
        }

        /// <summary>The serial number (tag 5A of EF.GDO 2F02 in the MF) as upper-case hex; the application selected before is selected again.</summary>
        public string getCardNumber()
        {
            if (cardNumber != null) return cardNumber;
            CardResponse r = Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 });
            if (r.Success) r = SelectFilebyID(new byte[] { 0x2F, 0x02 });
            if (r.Success) r = readBinaryFile();
            if (lastAid != null) SelectApplicationbyAppID(HelperClass.HexStringToByte(lastAid));
            byte[] d = r.Response;
            for (int i = 0; r.Success && i + 1 < d.Length; i += 2 + d[i + 1])
                if (d[i] == 0x5A && i + 2 + d[i + 1] <= d.Length)
                    return cardNumber = HelperClass.HexValuesToHexString(d, i + 2, d[i + 1]);
            throw new InvalidOperationException("No card number (SW " + r.SW.ToString("X4") + ")");
        }

        public CardResponse SelectApplicationbyAppID(string aidHex) { return SelectApplicationbyAppID(HelperClass.HexStringToByte(aidHex)); }

        /// <summary>SELECT by DF name (00 A4 04 0C).</summary>
        public CardResponse SelectApplicationbyAppID(byte[] aid)
        {
            CardResponse r = Send(0x00, 0xA4, 0x04, 0x0C, aid);
            if (r.Success) lastAid = HelperClass.HexValuesToHexString(aid);
            return r;
        }

        public CardResponse SelectFilebyID(string fidHex) { return SelectFilebyID(HelperClass.HexStringToByte(fidHex)); }

        /// <summary>SELECT by file ID (00 A4 00 0C): the MF, or a DF or EF of the current DF.</summary>
        public CardResponse SelectFilebyID(byte[] fid) { return Send(0x00, 0xA4, 0x00, 0x0C, fid); }

        /// <summary>The whole current transparent EF: READ BINARY in steps of Le=00 until a short answer or the end (6B00/6282).</summary>
        public CardResponse readBinaryFile()
        {
            List<byte> all = new List<byte>();
            while (true)
            {
                CardResponse r = Send(0x00, 0xB0, (byte)(all.Count >> 8), (byte)all.Count, null, 0);
                bool end = r.SW == 0x6B00 || r.SW == 0x6282;
                if (!r.Success && !(end && (all.Count > 0 || r.SW == 0x6282))) return r;
                all.AddRange(r.Response);
                if (end || r.Response.Length < 256) return new CardResponse(0x90, 0x00, all.ToArray(), "9000", "readBinaryFile");
            }
        }

        /// <summary>READ RECORD n of the current EF (00 B2 n 04, Le=00).</summary>
        public CardResponse readRecord(int recordNumber) { return Send(0x00, 0xB2, (byte)recordNumber, 0x04, null, 0); }

        /// <summary>UPDATE RECORD n of the current EF (00 DC n 04).</summary>
        public CardResponse updateRecord(int recordNumber, byte[] data) { return Send(0x00, 0xDC, (byte)recordNumber, 0x04, data); }

        /// <summary>UPDATE BINARY from offset 0 in pieces of 255 bytes; the first failing answer or the last one.</summary>
        public CardResponse writeBinaryFile(byte[] data)
        {
            CardResponse r = null;
            for (int off = 0; off < data.Length || r == null; off += 255)
            {
                byte[] part = new byte[Math.Min(255, data.Length - off)];
                Array.Copy(data, off, part, 0, part.Length);
                r = Send(0x00, 0xD6, (byte)(off >> 8), (byte)off, part);
                if (!r.Success) break;
            }
            return r;
        }

        /// <summary>MANAGE SECURITY ENVIRONMENT: SET (00 22 p1 crtTag, data keyRefTag 01 keyRef [80 01 algoId]).</summary>
        public CardResponse MSESet(byte algoId, byte keyRef, byte keyRefTag, byte p1, byte crtTag, bool includeAlgoId)
        {
            List<byte> d = new List<byte> { keyRefTag, 0x01, keyRef };
            if (includeAlgoId) d.AddRange(new byte[] { 0x80, 0x01, algoId });
            return Send(0x00, 0x22, p1, crtTag, d.ToArray());
        }

        /// <summary>PSO: COMPUTE DIGITAL SIGNATURE (00 2A 9E 9A) or, with decipher, PSO: DECIPHER (00 2A 80 86); data as given.</summary>
        public CardResponse SignData(byte[] data, bool decipher)
        {
            return decipher ? Send(0x00, 0x2A, 0x80, 0x86, data, 0) : Send(0x00, 0x2A, 0x9E, 0x9A, data, 0);
        }

        /// <summary>The PIN's state from VERIFY without data (00 20 00 ref): 9000, 63Cx, 6983, 6984, 6A88.</summary>
        public PinStatus getPinStatus(byte pinRef)
        {
            CardResponse r = Send(0x00, 0x20, 0x00, pinRef);
            PinStatus s = new PinStatus { statusword = (ushort)r.SW };
            int sw = (ushort)r.SW;
            s.Found = r.Success || (sw & 0xFFF0) == 0x63C0 || sw == 0x6983 || sw == 0x6984;
            if ((sw & 0xFFF0) == 0x63C0) s.RetryCount = sw & 0x0F;
            s.Locked = sw == 0x6983 || sw == 0x63C0;
            s.NullPin = sw == 0x6984;
            return s;
        }
    }
}
