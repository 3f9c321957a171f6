using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using libPCSC.pcscWrapper;

namespace libSmartCard
{
    /// <summary>
    /// PIN and challenge-response key commands (ISO 7816-4): the card's list of them, VERIFY, CHANGE REFERENCE DATA,
    /// RESET RETRY COUNTER, GET CHALLENGE / EXTERNAL AUTHENTICATE, and VERIFY through a reader's PIN pad.
    /// </summary>
    public partial class SmartCard
    {
        /// <summary>
        /// The PINs (PinInfo) and challenge-response keys (CRKeyInfo) that the PKCS#15 application (DF 5015) lists in
        /// its authentication-object record file 4401: one record per object, A0 { 0C label, 80 ref, 81 min length,
        /// 82 stored length, [83 ref of the unblocking object] } for a PIN, A1 { 0C label, 80 ref, [83 ...] } for a key.
        /// Empty when the card has no such file.
        /// </summary>
        public List<object> getPinsAndCrKeys()
        {
            List<object> list = new List<object>();
            CardResponse r = SelectFilebyID(new byte[] { 0x3F, 0x00 });
            if (r.Success) r = SelectFilebyID(new byte[] { 0x50, 0x15 });
            if (r.Success) r = SelectFilebyID(new byte[] { 0x44, 0x01 });
            for (int n = 1; r.Success; n++)
            {
                r = readRecord(n);
                TLVObject o = r.Success ? new TLVObject(r.Response) : null;
                if (o == null || (o.Tag != 0xA0 && o.Tag != 0xA1)) continue;
                Func<int, byte> b = t => o.getSubObject(t) == null ? (byte)0 : o.getSubObject(t).Value[0];
                string label = o.getSubObject(0x0C) == null ? "" : Encoding.UTF8.GetString(o.getSubObject(0x0C).Value);
                if (o.Tag == 0xA1) list.Add(new CRKeyInfo { Label = label, CrKeyID = b(0x80), ResetByID = b(0x83) });
                else list.Add(new PinInfo { Label = label, PinID = b(0x80), MinLength = b(0x81), StoredLength = b(0x82), ResetByID = b(0x83) });
            }
            foreach (PinInfo p in list.OfType<PinInfo>())
                p.IsPuk = list.OfType<PinInfo>().Any(q => q.ResetByID == p.PinID) || list.OfType<CRKeyInfo>().Any(k => k.ResetByID == p.PinID);
            return list;
        }

        /// <summary>
        /// One PIN command 00 ins p1 pinRef [data]: VERIFY (20, P1 00), CHANGE REFERENCE DATA (24; P1 00 old||new,
        /// 01 new only), RESET RETRY COUNTER (2C; P1 00 PUK||new, 01 PUK, 02 new after the unblocking key's authentication).
        /// </summary>
        public CardResponse PinCommand(byte ins, byte p1, byte pinRef, byte[] data)
        {
            return Send(0x00, ins, p1, pinRef, data);
        }

        /// <summary>
        /// GET CHALLENGE (16 bytes), then EXTERNAL AUTHENTICATE (00 82 00 keyRef) with the challenge encrypted by the
        /// 16-byte AES key (ECB). The answer of EXTERNAL AUTHENTICATE (63Cx: wrong key, x tries left).
        /// </summary>
        public CardResponse AuthenticateCrKey(byte keyRef, byte[] key)
        {
            CardResponse c = Send(0x00, 0x84, 0x00, 0x00, null, 16);
            if (!c.Success) return c;
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                return Send(0x00, 0x82, 0x00, keyRef, aes.CreateEncryptor().TransformFinalBlock(c.Response, 0, c.Response.Length));
            }
        }

        /// <summary>
        /// Sets a new challenge-response key (CHANGE REFERENCE DATA 00 24 01, P2 SecureMessaging.Parameter06); the card
        /// wants the key authenticated, or its unblocking PIN verified, before.
        /// </summary>
        public CardResponse ChangeCrKey(byte[] newKey)
        {
            return Send(0x00, 0x24, 0x01, SecureMessaging.Parameter06, newKey);
        }

        /// <summary>
        /// A PIN command (see PinCommand: VERIFY 20 00, CHANGE REFERENCE DATA 24 01, RESET RETRY COUNTER 2C 01) whose one
        /// PIN is typed on the reader's pad: a PC/SC part 10 PIN_VERIFY_STRUCTURE (ASCII PIN of minLen..maxLen digits,
        /// 30 s) sent with SCardControl; the card's answer, or 6F00 with the reader's error when PC/SC refuses the command
        /// (a reader without a PIN pad has no control code for it).
        /// </summary>
        public CardResponse PinPadCommand(byte ins, byte p1, byte pinRef, int minLen, int maxLen)
        {
            byte[] apdu = { 0x00, ins, p1, pinRef, 0x00 };
            List<byte> s = new List<byte> { 30, 0, 0x82, 0x00, 0x00, (byte)maxLen, (byte)minLen, 0x02, 0x01, 0x09, 0x04, 0x00, 0, 0, 0 };
            s.AddRange(BitConverter.GetBytes(apdu.Length));
            s.AddRange(apdu);
            UIntPtr code = pcsc.getTerminalFeatures(hCard).pVerifyPinDirect;
            try { return new CardResponse(pcsc.SCardControl(hCard, code, s.ToArray(), (UIntPtr)s.Count), "PinPadCommand"); }
            catch (InvalidOperationException e) { return new CardResponse(0x6F, 0x00, null, e.Message, "PinPadCommand"); }
        }
    }
}
