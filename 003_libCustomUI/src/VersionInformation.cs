using libSmartCard;
using System.Collections.Generic;
using System;


namespace libCustomUI
{
    /// <summary>
    /// A class for maintaining version information
    /// </summary>
    public class VersionInformation
    {
        private string versionName;
        private int majorVersion;
        private int minorVersion;
        private int tcosmajorVersion;
        private int tcosminorVersion;
        private int libmajorVersion;
        private int libminorVersion;

        /// <summary>
        /// Starts empty and is filled by callers; ContainsAID and ContainsApplicationName scan it
        /// linearly, so duplicates are allowed and the first match decides.
        /// </summary>
        public List<Applications> Applications;

        /// <summary>
        /// Get or set the type of the version
        /// </summary>
        public VersionType Versiontype { get; set; }
        /// <summary>
        /// Get the version name
        /// </summary>
        public string VersionName
        {
            get { return this.versionName; }
        }

        public string VersionString { get; set; }

        /// <summary>
        /// Get the majorVersion
        /// </summary>
        public int MajorVersion
        {
            get { return this.majorVersion; }
        }

        /// <summary>
        /// Gets the minorVersion
        /// </summary>
        public int MinorVersion
        {
            get { return this.minorVersion; }
        }

        /// <summary>
        /// Gets or sets the TCOS major version
        /// </summary>
        public int TcosMajorVersion 
        {
            get { return this.tcosmajorVersion; }

            set { this.tcosmajorVersion = value; }
        }

        public int TcosMinorVersion
        {
            get { return this.tcosminorVersion; }

            set { this.tcosminorVersion = value; }
        }

        public int LibMajorVersion
        {
            get { return this.libmajorVersion; }

            set { this.libmajorVersion = value; }
        }

        public int LibMinorVersion
        {
            get { return this.libminorVersion; }

            set { this.libminorVersion = value; }
        }

        /// <summary>
        /// True only for TCOS 3.4 exactly; every other major/minor pair, including unset zeros,
        /// reports false.
        /// </summary>
        public bool isECC
        {
            get
            {
                if (tcosmajorVersion == 3 && tcosminorVersion == 4)
                    return true;
                else return false;
            }
        }

        public string PathToConfig { get; set; }
        public string PathToDocumentation { get; set; }

        /// <summary>
        /// Cast of System.PlatformID, so every Unix flavour reports the same Unix value and cannot
        /// be told apart here.
        /// </summary>
        public static int PlatformID
        {
            get
            {
                // the enum for OS version returns 4 for Unix, inconsider of the
                // Unix type: Android, iOS, Linux, BSD, Solaris, ...
                return ((int)System.Environment.OSVersion.Platform);
            }
        }

        public static string Separator
        {
            get { if (Unix) return "/"; else return "\\"; }
        }

        public static string Platform
        {
            // Turns the numeric id back into its PlatformID name; an id outside the enum prints as
            // its number.
            get { return ((System.PlatformID)(VersionInformation.PlatformID)).ToString(); }
        }

        /// <summary>
        /// Tell if the current system is unix.
        /// </summary>
        public static bool Unix
        {
            get
            {
                // 128 is matched as a raw number besides the Unix and MacOSX enum values; all
                // three count as Unix.
                switch (PlatformID)
                {
                    case (int)(System.PlatformID.Unix):
                    case (int)(System.PlatformID.MacOSX):
                    case 128:
                        return true;
                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Tell if the current system is a Windows platform.
        /// </summary>
        public static bool Win32
        {
            get
            {
                // Anything not matched as Unix counts as Windows, including Xbox and other
                // non-Unix ids.
                return !Unix;
            }
        }


        /// <summary>
        /// Get or set the used language
        /// </summary>
        public Languages Language { get; set; }

        /// <summary>
        /// Get or set the usage of the access control
        /// </summary>
        public bool UseAccessControl { get; set; }

        /// <summary>
        /// Get or set the usage of the pinpad
        /// </summary>
        public bool UsePinPad { get; set; }


        /// <summary>
        /// Get or set if the user should be informed weither the root
        /// certificate could be checked online
        /// </summary>
        public bool OnlineCertCheck { get; set; }

        /// <summary>
        /// Get or set the usage of the extended view
        /// </summary>
        public bool ExtendedView { get; set; }

        /// <summary>
        /// Get or set if there are elevated rights
        /// </summary>
        public bool IsElevated { get; set; }

        /// <summary>
        /// Get or set the usage of elevated rights
        /// </summary>
        public bool UseElevated { get; set; }

        /// <summary>
        /// Get or set the usage of extended length
        /// </summary>
        public bool ExtendedLength { get; set; }

        public bool OnlyMSCPZerts { get; set; }


        /// <summary>
        /// The Constructer for the VersionInformation Class.
        /// Creates the list of applications
        /// </summary>
        public VersionInformation(string Name, int Major, int Minor)
        {
            // Name and both version numbers are fixed here and have no setters afterwards.
            this.versionName                = Name;
            this.majorVersion               = Major;
            this.minorVersion               = Minor;
            Applications                    = new List<Applications>();
        }

        /// <summary>
        /// Compares with ordinal string equality, so a case difference does not match; returns
        /// false on an empty list.
        /// </summary>
        public bool ContainsAID(string AID)
        {
            foreach (Applications theApplication in Applications)
            {
                if (theApplication.AID == AID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same exact-match rule as ContainsAID, applied to the application name.
        /// </summary>
        public bool ContainsApplicationName(string Name)
        {
            foreach (Applications theApplication in Applications)
            {
                if (theApplication.Name == Name)
                    return true;
            }
            return false;
        }

    }
}
