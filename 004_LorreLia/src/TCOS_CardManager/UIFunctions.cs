using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using libSmartCard;
using libCustomUI.Utility;

namespace TCOS_CardManager
{
    /// <summary>
    /// PIN actions for LorreLia: each asks the user in a PinDialog, checks a new PIN against the PIN rules, then
    /// sends the card command and returns its status word. The PIN-pad flag and the last bool are not used.
    /// </summary>
    public static class UIFunctions
    {
        public enum LoginReturn { LOGINSUCCESS, WRONGPIN, LOCKED, CANCELLED, PINRULEERROR, CARDERROR }

        public static LoginReturn doPinLogin(byte pinRef, string pinName, SmartCard card, int minLen, int maxLen, bool usePinPad, string configPath, bool unknown, out PinRuleReturnValue ruleRet, out short sw)
        {
            ruleRet = new PinRuleReturnValue(null, PinVerifyReturn.Ok);
            sw = 0;
            string[] pin = PinDialog.Ask(pinName, false, (pinName, minLen, maxLen));
            return pin == null ? LoginReturn.CANCELLED : PinCommand(card, 0x20, 0x00, pinRef, pin[0], out sw);
        }

        /// <summary>CHANGE REFERENCE DATA with old || new PIN.</summary>
        public static LoginReturn doPinChange(byte pinRef, string pinName, SmartCard card, int minLen, int maxLen, bool usePinPad, string configPath, out PinRuleReturnValue ruleRet, out short sw)
        {
            ruleRet = null;
            sw = 0;
            string[] pin = PinDialog.Ask(pinName, true, ("Old " + pinName, minLen, maxLen), ("New " + pinName, minLen, maxLen));
            if (pin == null) return LoginReturn.CANCELLED;
            if (!RulesPassed(pin[1], minLen, maxLen, configPath, out ruleRet)) return LoginReturn.PINRULEERROR;
            return PinCommand(card, 0x24, 0x00, pinRef, pin[0] + pin[1], out sw);
        }

        /// <summary>Sets the first PIN of a PIN still in its null-PIN (transport) state: CHANGE REFERENCE DATA with null PIN || new PIN.</summary>
        public static LoginReturn doPinInit(byte pinRef, string pinName, string nullPin, SmartCard card, int minLen, int maxLen, bool usePinPad, string configPath, out PinRuleReturnValue ruleRet, out short sw)
        {
            ruleRet = null;
            sw = 0;
            string[] pin = PinDialog.Ask(pinName, true, ("New " + pinName, minLen, maxLen));
            if (pin == null) return LoginReturn.CANCELLED;
            if (!RulesPassed(pin[0], minLen, maxLen, configPath, out ruleRet)) return LoginReturn.PINRULEERROR;
            return PinCommand(card, 0x24, 0x00, pinRef, nullPin + pin[0], out sw);
        }

        /// <summary>RESET RETRY COUNTER with the reset PIN || the new PIN.</summary>
        public static LoginReturn doPinReset(byte pinRef, string pinName, string resetPinName, SmartCard card, int minLenReset, int maxLenReset, int minLen, int maxLen, bool usePinPad, string configPath, bool unknown, ref PinRuleReturnValue ruleRet, ref short sw)
        {
            string[] pin = PinDialog.Ask(pinName, true, (resetPinName, minLenReset, maxLenReset), ("New " + pinName, minLen, maxLen));
            if (pin == null) return LoginReturn.CANCELLED;
            if (!RulesPassed(pin[1], minLen, maxLen, configPath, out ruleRet)) return LoginReturn.PINRULEERROR;
            return PinCommand(card, 0x2C, 0x00, pinRef, pin[0] + pin[1], out sw);
        }

        /// <summary>The solo dialog: only the reset PIN is asked; RESET RETRY COUNTER, P1=01, resets the counter.</summary>
        public static LoginReturn doPinResetSolo(byte pinRef, string pinName, SmartCard card, int minLen, int maxLen, bool usePinPad, string configPath, bool unknown, ref PinRuleReturnValue ruleRet, ref short sw)
        {
            string[] pin = PinDialog.Ask(pinName, false, ("Reset PIN", minLen, maxLen));
            return pin == null ? LoginReturn.CANCELLED : PinCommand(card, 0x2C, 0x01, pinRef, pin[0], out sw);
        }

        static bool RulesPassed(string pin, int minLen, int maxLen, string configPath, out PinRuleReturnValue ruleRet)
        {
            PinVerify rules = new PinVerify();
            rules.Init(configPath);
            PinVerifyReturn r = rules.Verify(pin, minLen, maxLen, out ruleRet);
            return r == PinVerifyReturn.Ok || r == PinVerifyReturn.NoRules;
        }

        static LoginReturn PinCommand(SmartCard card, byte ins, byte p1, byte pinRef, string pins, out short sw)
        {
            sw = card.PinCommand(ins, p1, pinRef, Encoding.ASCII.GetBytes(pins)).SW;
            if (sw == unchecked((short)0x9000)) return LoginReturn.LOGINSUCCESS;
            if ((sw & 0xFFF0) == 0x63C0) return LoginReturn.WRONGPIN;
            return sw == 0x6983 ? LoginReturn.LOCKED : LoginReturn.CARDERROR;
        }
    }

    /// <summary>Builds a short APDU (CLA 00) and sends it through SmartCard.Transmit.</summary>
    internal static class Apdu
    {
        public static byte[] Send(SmartCard card, byte ins, byte p1, byte p2, byte[] data, bool le)
        {
            data = data ?? new byte[0];
            byte[] head = { 0x00, ins, p1, p2 };
            byte[] lc = data.Length > 0 ? new[] { (byte)data.Length } : new byte[0];
            return card.Transmit(head.Concat(lc).Concat(data).Concat(le ? new byte[] { 0 } : new byte[0]).ToArray());
        }

        public static short SW(byte[] r) { return (short)(r[r.Length - 2] << 8 | r[r.Length - 1]); }

        public static byte[] Data(byte[] r) { return r.Take(r.Length - 2).ToArray(); }
    }

    /// <summary>
    /// A plain PIN dialog: one masked field per PIN (label, minLen..maxLen), with repeat a last field that must
    /// match the one before it. OK is enabled only when every field fits. Returns the PINs, or null on Cancel.
    /// </summary>
    internal class PinDialog : Form
    {
        readonly TextBox[] boxes;

        PinDialog(string title, bool repeat, (string label, int min, int max)[] fields)
        {
            if (repeat) fields = fields.Concat(new[] { ("Repeat " + fields.Last().label, fields.Last().min, fields.Last().max) }).ToArray();
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(380, 50 + fields.Length * 30);
            boxes = new TextBox[fields.Length];
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 15 + fields.Length * 30), Enabled = false };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(290, 15 + fields.Length * 30) };
            for (int i = 0; i < fields.Length; i++)
            {
                var f = fields[i];
                Controls.Add(new Label { Text = f.label, Location = new Point(10, 13 + i * 30), Size = new Size(150, 20) });
                boxes[i] = new TextBox { Location = new Point(165, 10 + i * 30), Width = 200, MaxLength = f.max, UseSystemPasswordChar = true, TabIndex = i };
                boxes[i].TextChanged += (s, e) => ok.Enabled = fields.Select((g, j) => boxes[j].TextLength >= g.min && boxes[j].TextLength <= g.max).All(b => b)
                    && (!repeat || boxes[boxes.Length - 1].Text == boxes[boxes.Length - 2].Text);
                Controls.Add(boxes[i]);
            }
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public static string[] Ask(string title, bool repeat, params (string label, int min, int max)[] fields)
        {
            using (PinDialog dlg = new PinDialog(title, repeat, fields))
                return dlg.ShowDialog() == DialogResult.OK ? dlg.boxes.Take(fields.Length).Select(b => b.Text).ToArray() : null;
        }
    }
}
