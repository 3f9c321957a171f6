/*
 * Turns one line of remote command text into typed fields: a command word, a numeric id, a Target,
 * an APDU hex string and a hash. It can also rebuild the line as text, without the hash.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace libPCSC.pcscRemote
{
    /// <summary>
    /// Enum.Parse in the constructor matches these names, or their numbers, against the third field
    /// of the command.
    /// </summary>
    public enum Target { ICC = 0, CT = 1, HOST = 2, DRIVER = 3 };

    /// <summary>
    /// An args type that allows us access to the command strings parsed
    /// into array, Command Target (by delineator), and Hash.
    /// </summary>
    public class CommandArgs : EventArgs
    {
        #region file_fields
        private string command;
        private int id;
        private Target dad;
        private string apdu;
        private string hash;
        private bool valid;
        #endregion

        #region ro_properties
        /// <summary>
        /// Only the five-field path sets this, and every other input throws, so any constructed
        /// instance reads true.
        /// </summary>
        public bool Valid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return valid; }
        }
        public string Command
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return string.Join(" ", command, id, DADasString, APDUasString); }
        }

        public string APDUasString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return apdu; }
        }
        public byte[] APDU
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return HelperClass.HexStringToByte(apdu); }
        }

        public string Hash
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return hash; }
        }
        public int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return id; }
        }
        public string DADasString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dad.ToString(); }
        }

        public Target DAD
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dad; }
        }
        #endregion
        #region constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommandArgs(string sCommand)
        {
            // Splitting on single spaces means a doubled space yields an empty field and changes
            // the count. "X 7 ICC 00A40400 ab" gives five fields.
            string[] args = sCommand.Split(' ');
            switch (args.Length)
            {
                case 5:
                    {

                        command = args[0];
                        // Int32.Parse throws FormatException if the id is not a decimal number.
                        id = Int32.Parse(args[1]);
                        // Accepts a name such as "CT" or a number such as "1" (case-sensitive); an
                        // unknown name throws ArgumentException.
                        dad = (Target)Enum.Parse(typeof(Target), args[2]);
                        apdu = args[3];
                        hash = args[4];
                        valid = true;
                        break;
                    }
                default:
                    {
                        // Any count other than five, including an empty string, ends here.
                        throw new System.ArgumentException("String argument for command parse must consist of 5 space delineated values.");
                    }
            }
        }
        #endregion
    }
}
