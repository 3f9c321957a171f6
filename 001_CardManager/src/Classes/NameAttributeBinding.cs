/*
 * Holds one named attribute's caption, name, OID, default value and mandatory flag. Each value is
 * set through a setter-only property that writes it to its private field.
 */
namespace CardManager.Classes
{
    public class NameAttributeBinding
    {
        #region Privater Datenspeicher der Klasse NameAttributeBinding
        private string _Caption = String.Empty;

        private string _Name = String.Empty;
        /// <summary>
        /// Starts as String.Empty, as do the other text fields, so a field that is never set holds
        /// an empty string rather than null.
        /// </summary>
        private string _oid = String.Empty;
        private string _defaultvalue = String.Empty;
        /// <summary>
        /// Stays false until Mandatory is set to true.
        /// </summary>
        private bool _mandatory = false;
        #endregion


        #region Setter-/Getter-Methoden der dazu passenden privaten Datenspeicher der Klasse NameAttributeBinding
        /// <summary>
        /// Gibt die Bezeichnung (z.B. vorname bzw. CN) der Information an.
        /// </summary>
        public string Caption
        {
            set { this._Caption = value; }
        }
        public string Name
        {
            set { this._Name = value; }
        }
        public string Oid
        {
            set { this._oid = value; }
        }
        public string DefaultValue
        {
            set { this._defaultvalue = value; }
        }
        public bool Mandatory
        {
            set { this._mandatory = value; }
        }
        #endregion


    }
}
