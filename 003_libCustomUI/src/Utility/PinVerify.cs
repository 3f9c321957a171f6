/*
 * Checks a PIN against rules read from an XML file. Init turns each VerifyRule row into a PinRule
 * and appends it to a shared list. Verify then runs the enabled rules in list order and stops at
 * the first result that is not Ok, giving that result both as its return value and in a
 * PinRuleReturnValue. Each PinRule checks the length first, then either applies a regular
 * expression whose match forbids the PIN, or picks a built-in check by id. Until Init has read at
 * least one row, Verify returns NoRules.
 */
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace libCustomUI.Utility
{
    /// <summary>
    /// Zu überprüfende Eingaben
    /// </summary>
    public enum PinRuleType
    {
        /// <summary>
        /// Matches the ruletype number in the XML: 0 is RegEx, 1 is Methode.
        /// </summary>
        RegEx = 0,
        Methode = 1,
    }

    /// <summary>
    /// Rückgabewert der Verifizierung
    /// </summary>
    public enum PinVerifyReturn
    {
        /// <summary>
        /// Ok is the only passing result; the others name why the PIN or the rule check failed.
        /// </summary>
        Ok = 0,
        ToShort,
        ToLong,
        RuledOut,
        NotInitialized,
        RuleDisabled,
        NoRules,
        UnknownError,
    }

    public class PinVerify
    {
        /// <summary>
        /// Stays null until Init reads a rule row; Verify reports a null list as NoRules.
        /// </summary>
        private List<PinRule> ruleIdList;

        /// <summary>
        /// Returns true, with no rules loaded, when the path is null or empty or no
        /// libPinVerifyRules.xml exists there, and false only when reading or parsing throws. The
        /// file name is appended directly, so the path must end with its separator: "cfg/" gives
        /// "cfg/libPinVerifyRules.xml". A second call appends to the rules already loaded.
        /// </summary>
        public bool Init(string configpath)
        {
            try
            {
                if (configpath == null)
                    return true;
                if (configpath.Equals(""))
                    return true;
                if (!System.IO.File.Exists(configpath + "libPinVerifyRules.xml"))
                    return true;

                DataSet theSet = new DataSet();
                theSet.ReadXml(configpath + "libPinVerifyRules.xml");

                // A missing VerifyRule table, or a non-numeric id, ruletype or enabled value,
                // throws and makes Init return false; rows added before the failure stay in the
                // list.
                foreach (DataRow theRow in theSet.Tables["VerifyRule"].Rows)
                {
                    if (this.ruleIdList == null)
                        this.ruleIdList = new List<PinRule>();
                    int id = int.Parse(theRow["id"].ToString());
                    int ruleType = int.Parse(theRow["ruletype"].ToString());
                    PinRuleType ruleTypeValue;
                    // Any ruletype other than 0 becomes Methode, so 7 is treated like 1.
                    switch (ruleType)
                    {
                        case 0:
                            ruleTypeValue = PinRuleType.RegEx;
                            break;
                        case 1:
                            ruleTypeValue = PinRuleType.Methode;
                            break;
                        default:
                            ruleTypeValue = PinRuleType.Methode;
                            break;
                    }
                    // A row without an expression value fails this cast and makes Init return
                    // false.
                    string rule = (string)theRow["expression"];
                    int enabled = int.Parse(theRow["enabled"].ToString());
                    bool enabledValue;
                    // Only 1 enables a rule; 0 and any other number disable it.
                    switch (enabled)
                    {
                        case 0:
                            enabledValue = false;
                            break;
                        case 1:
                            enabledValue = true;
                            break;
                        default:
                            enabledValue = false;
                            break;
                    }
                    PinRule theRule = new PinRule(id, rule, enabledValue, ruleTypeValue);
                    this.ruleIdList.Add(theRule);
                }

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verifiziert die Eingabe der PIN gegen die hinterlegten Regeln.
        /// </summary>
        /// <param name="Pin">Wert der eingegebenen PIN</param>
        /// <returns>Ergebnis der Prüfung</returns>
        public PinVerifyReturn Verify(string Pin, int iMinLen, int iMaxLen, out PinRuleReturnValue ReturnValue)
        {
            // Disabled rules are skipped here, so a rule's RuleDisabled result never reaches the
            // caller. If every rule is disabled, no length check runs at all and any PIN, even an
            // empty one, returns Ok. A null Pin throws from the length check inside
            // PinRule.Verify.
            if (this.ruleIdList != null)
            {
                if (this.ruleIdList.Count == 0)
                {
                    ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
                    return PinVerifyReturn.NoRules; //returnieren daß keine rules vorhanden sind.
                }
                // sequentiell nach match gegen expressions prüfen.
                foreach (PinRule rule in this.ruleIdList)
                {
                    if (rule.Enabled)
                    {
                        PinVerifyReturn valid = rule.Verify(Pin, iMinLen, iMaxLen);
                        if (valid != PinVerifyReturn.Ok)
                        {
                            // The return value records the failing rule and the same result the
                            // method returns.
                            ReturnValue = new PinRuleReturnValue(rule, valid);
                            return valid;
                        }
                    }
                }

                ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.Ok);
                return PinVerifyReturn.Ok; // bei keinen matches eingabe in Ordnung
            }
            else
            {
                ReturnValue = new PinRuleReturnValue(null, PinVerifyReturn.NoRules);
                return PinVerifyReturn.NoRules;
            }
        }
    }

    public class PinRuleReturnValue
    {
        /// <summary>
        /// Pairs a result with the rule that produced it; Verify leaves Rule null for Ok and
        /// NoRules.
        /// </summary>
        public PinRuleReturnValue(PinRule rule, PinVerifyReturn value)
        {
            this.Rule = rule;
            this.Value = value;
        }

        public PinRule Rule { get; set; }

        public PinVerifyReturn Value { get; set; }
    }

    public class PinRule
    {
        private bool initialized = false;
        public PinRule(int id, string rule, bool enabled, PinRuleType ruleType)
        {
            this.Id = id;
            this.Expression = rule;
            this.Enabled = enabled;
            this.RuleType = ruleType;
            this.initialized = true;
        }

        public int Id { get; set; }

        public string Expression { get; set; }

        public bool Enabled { get; set; }

        public PinRuleType RuleType
        {
            get;
            set;
        }
        /// <summary>
        /// Verifiziert die Eingabe der PIN gegen die hinterlegten Regeln.
        /// </summary>
        /// <param name="Pin">Wert der eingegebenen PIN</param>
        /// <returns>Ergebnis der Prüfung</returns>
        public PinVerifyReturn Verify(string Pin, int iMinlen, int iMaxLen)
        {
            if (this.initialized == false)
            {
                return PinVerifyReturn.NotInitialized;
            }

            //überspringen, wenn deaktiviert.
            if (!this.Enabled)
            {
                return PinVerifyReturn.RuleDisabled;
            }
            // The bounds are inclusive: with min 4 and max 8, lengths 4 to 8 go on to the rule
            // check, while a 3-character PIN gives ToShort before any expression runs.
            if (Pin.Length < iMinlen)
            {
                return PinVerifyReturn.ToShort;
            }
            if (Pin.Length > iMaxLen)
            {
                return PinVerifyReturn.ToLong;
            }

            switch (this.RuleType)
            {
                case PinRuleType.RegEx:
                    return VerifyRegEx(Pin);
                case PinRuleType.Methode:
                    return VerifyMethode(Pin);
                default:
                    return PinVerifyReturn.Ok;
            }
        }

        /// <summary>
        /// The built-in check is chosen by Id, not by Expression: id 1 is the repeated-character
        /// check, id 2 the sequence check, and any other id passes as Ok.
        /// </summary>
        private PinVerifyReturn VerifyMethode(string Pin)
        {
            switch (this.Id)
            {
                case 1:
                    return VerifyRule1(Pin);
                case 2:
                    return VerifyRule2(Pin);
                default:
                    return PinVerifyReturn.Ok;
            }
        }

        /// <summary>
        /// A match forbids the PIN, so the expression describes banned patterns and finds them
        /// anywhere unless anchored; "^0000$" rules out only "0000". The Regex is built anew on
        /// each call, and an invalid expression throws here without being caught by either Verify.
        /// </summary>
        private PinVerifyReturn VerifyRegEx(string Pin)
        {
            Regex regEx = new Regex(this.Expression);
            Match match = regEx.Match(Pin);
            if (match.Success)
            {
                return PinVerifyReturn.RuledOut;
            }
            return PinVerifyReturn.Ok;
        }

        #region Methoden
        /// <summary>
        /// Überprüfung mit 3x gleichen zahlen.
        /// </summary>
        private PinVerifyReturn VerifyRule1(string Pin)
        {
            try
            {
                char[] c = Pin.ToCharArray();
                for (int i = 0; i < c.Length; i++)
                {
                    // Characters are compared by char code, so any character counts, not only
                    // digits: "1222" is ruled out at i=1, because c[1], c[2] and c[3] are all '2'.
                    int current = (int)c[i];
                    int next = 0;
                    int nextNext = 0;
                    if (i + 1 < c.Length)
                        next = (int)c[i + 1];
                    // next and nextNext stay 0 past the end of the array, and the != 0 tests use
                    // that to skip windows shorter than three; a '\0' inside the PIN is skipped
                    // the same way.
                    if (next != 0)
                    {
                        if (current == next)
                        {
                            if (i + 2 < c.Length)
                                nextNext = (int)c[i + 2];
                            if (nextNext != 0)
                            {
                                if (current == nextNext)
                                {
                                    return PinVerifyReturn.RuledOut;
                                }
                            }
                        }
                    }
                }
                return PinVerifyReturn.Ok;
            }
            catch
            {
                return PinVerifyReturn.UnknownError;
            }
        }

        /// <summary>
        /// Überprüfung auf 3 hintereinander folgende Zahlen (vorwärts/rückwärts)
        /// </summary>
        private PinVerifyReturn VerifyRule2(string Pin)
        {
            try
            {
                char[] c = Pin.ToCharArray();
                for (int i = 0; i < c.Length; i++)
                {
                    int current = (int)c[i];
                    int next = 0;
                    int nextNext = 0;
                    if (i + 1 < c.Length)
                        next = (int)c[i + 1];
                    if (next != 0)
                    {
                        // The ascending pass looks for codes c, c+1, c+2: "4123" is ruled out at
                        // i=1 by '1','2','3', and "abc" would be ruled out too.
                        if (current + 1 == next)
                        {
                            if (i + 2 < c.Length)
                                nextNext = (int)c[i + 2];
                            if (nextNext != 0)
                            {
                                if (current + 2 == nextNext)
                                {
                                    return PinVerifyReturn.RuledOut;
                                }
                            }
                        }
                    }
                }
                // The descending pass looks for codes c, c-1, c-2: "9876" is ruled out at i=0,
                // while "7980" passes both passes because no run of three steps evenly.
                for (int i = 0; i < c.Length; i++)
                {
                    int current = (int)c[i];
                    int next = 0;
                    int nextNext = 0;
                    if (i + 1 < c.Length)
                        next = (int)c[i + 1];
                    if (next != 0)
                    {
                        if (current - 1 == next)
                        {
                            if (i + 2 < c.Length)
                                nextNext = (int)c[i + 2];
                            if (nextNext != 0)
                            {
                                if (current - 2 == nextNext)
                                {
                                    return PinVerifyReturn.RuledOut;
                                }
                            }
                        }
                    }
                }
                return PinVerifyReturn.Ok;
            }
            catch
            {
                return PinVerifyReturn.UnknownError;
            }
        }
        #endregion

    }
}
