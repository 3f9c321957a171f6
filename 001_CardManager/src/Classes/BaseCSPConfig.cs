/*
 * Gathers the registry settings of the CSP driver as label and value rows in MyValues, and writes
 * single settings back. ReadRegistry runs from the constructor and from Refresh. It adds the
 * driver file versions, then reads PinPad from the manufacturer's Gen4 key. It reads LogLevel,
 * CacheMode and GlobalachPinMode from that Gen4 key, or from the EC1 key when the ICC type is TCOS
 * 2.3, TCOS 2.3D or TCOS 3. Cache and pin cache values are shown as enum names. The Set methods
 * write to the keys the reads use, and leave the fields and rows unchanged until the next Refresh.
 */
using libPCSC;
using libSmartCard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    public class BaseCSPConfig
    {
        /// <summary>
        /// AddDriverFileInfo shows a notice through this when no driver file is found. Nothing on
        /// that path catches, so it must be set by then.
        /// </summary>
        private NotificationView _notificationView;
        public NotificationView NotificationView
        {
            get { return _notificationView; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _notificationView = value;
            }
        }

        /// <summary>
        /// ReadRegistry reads its TCOS version number on every call, so it must be non-null even
        /// when a version is given.
        /// </summary>
        private SmartCard _myCard;
        public SmartCard MyCard
        {
            get { return _myCard; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myCard = value;
            }
        }

        private VersionInformation _myVersion;
        public VersionInformation MyVersion
        {
            get { return _myVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myVersion = value;
            }
        }

        private List<KeyValuePair<string, string>> _myValues;
        public List<KeyValuePair<string, string>> MyValues
        {
            get { return _myValues; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myValues = value;
            }
        }

        /// <summary>
        /// Read only for cards whose TCOS version is neither TCOS_3_0 nor Masked. For those two it
        /// keeps any earlier value, because Refresh does not reset it.
        /// </summary>
        private bool _regPinPad;
        public bool RegPinPad
        {
            get { return _regPinPad; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regPinPad = value;
            }
        }

        private bool _regLogLevel;
        public bool RegLogLevel
        {
            get { return _regLogLevel; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regLogLevel = value;
            }
        }

        /// <summary>
        /// Holds the registry number as it is for most cards. For TCOS 3.0 and Masked cards, the
        /// persistent and exact modes get 120 ORed in and the smart modes get 128.
        /// </summary>
        private int _regCacheMode;
        public int RegCacheMode
        {
            get { return _regCacheMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regCacheMode = value;
            }
        }

        /// <summary>
        /// Kept within the PinCacheMode range NONE to SMART. Any other number that parses becomes
        /// the value of TCOSGlobalPinCacheMode.UNKNOWN.
        /// </summary>
        private int _regPinCacheMode;
        public int RegPinCacheMode
        {
            get { return _regPinCacheMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regPinCacheMode = value;
            }
        }

        private string FileNamex64 = @"c:\windows\system32\tscsp4.dll";
        private string FileNamex86 = @"c:\windows\syswow64\tscsp4.dll";
        private string CyteNoReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\CyteNo\CSP";
        private string CyteNoRegWOW = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\CyteNo\CSP";
        private string SmartCardsReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Calais\SmartCards\TCOS4";
        private string Tcos23 = @"c:\windows\system32\t7816.dll";
        private string Tcos23d = @"c:\windows\system32\t7816d.dll";
        private string Tcos3 = @"c:\windows\system32\t7816t3.dll";
        private string SignatureCard = @"c:\windows\system32\t7816sc.dll";

        /// <summary>
        /// Reads the settings at once. Nothing is caught, so a registry or card error reaches
        /// whoever creates the object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCSPConfig(NotificationView notificationView, SmartCard myCard, VersionInformation myVersion)
        {
            _notificationView = notificationView;
            _myCard = myCard;
            _myVersion = myVersion;
            _myValues = new List<KeyValuePair<string, string>>();
            ReadRegistry();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            // _regPinPad is not reset; ReadRegistry reads it again for cards that have the setting.
            _regLogLevel = false;
            _regCacheMode = 0;
            _regPinCacheMode = 0;
            // Needed because ReadRegistry only appends rows.
            _myValues.Clear();
            ReadRegistry();
        }

        /// <summary>
        /// Appends driver rows, then PinPad for some cards only, LogLevel, cache mode, a separator
        /// and pin cache mode. A missing value keeps its field as on entry; a number that fails to
        /// parse becomes 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadRegistry()
        {
            AddDriverFileInfo();
            VersionInformation myVersion = _myVersion ?? new VersionInformation(_myCard);
            string Manufacturer = myVersion.Manufacturer;
            string IccType = myVersion.IccType;

            if (string.IsNullOrEmpty(Manufacturer))
            {
                Manufacturer = "SmartCards";
            }

            string sReg = CyteNoReg + @"\" + Manufacturer + @"\Gen4\";
            // PinPad is read from the Gen4 key before the switch below moves the key. So it always
            // comes from Gen4, even for cards whose other settings are under EC1, and SetPinPad
            // writes to Gen4 as well.
            object valueFromRegistry = CardManager.HelperClass.GetValueFromRegistry(sReg, "PinPad");

            // Example: IccType "TCOS 2.3D" with no manufacturer name moves the key to
            // HKEY_LOCAL_MACHINE\SOFTWARE\CyteNo\CSP\SmartCards\EC1\. Any other type, including
            // null, keeps the Gen4 key.
            switch (IccType)
            {
                case "TCOS 2.3":
                case "TCOS 2.3D":
                case "TCOS 3":
                    sReg = CyteNoReg + @"\" + Manufacturer + @"\EC1\";
                    break;
            }

            Debug.WriteLine("Smartcard manufacturer: " + Manufacturer);
            Debug.WriteLine("ICCType: " + IccType);
            Debug.WriteLine("Registry: " + sReg);

            // TCOS 3.0 and Masked cards get no PinPad row at all.
            if ((_myCard.TCOSVersionNumber != TCOSVersionNumber.TCOS_3_0) && (_myCard.TCOSVersionNumber != TCOSVersionNumber.Masked))
            {
                if (valueFromRegistry != null)
                {
                    _regPinPad = valueFromRegistry.ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    _regPinPad = false;
                }
                Debug.WriteLine("_regPinPad: " + _regPinPad);
                _myValues.Add(new KeyValuePair<string, string>(
                    CardManager.Properties.Strings.str_CardCFSectionPinPad,
                    _regPinPad.ToString()
                ));
            }

            object logLevelValue = CardManager.HelperClass.GetValueFromRegistry(sReg, "LogLevel");
            // Only an int counts, and only 4 means on. This matches SetLogLevel, which writes 4 or
            // 0.
            if (logLevelValue != null && logLevelValue is int)
            {
                _regLogLevel = (int)logLevelValue == 4;
            }
            Debug.WriteLine("_regLogLevel: " + _regLogLevel);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionLogLevel,
                _regLogLevel.ToString()
            ));

            valueFromRegistry = CardManager.HelperClass.GetValueFromRegistry(sReg, "CacheMode");
            if (valueFromRegistry != null)
            {
                // For cards other than TCOS 3.0 and Masked, the parsed number is used as it is.
                if ((_myCard.TCOSVersionNumber != TCOSVersionNumber.TCOS_3_0) && (_myCard.TCOSVersionNumber != TCOSVersionNumber.Masked))
                {
                    int.TryParse(valueFromRegistry.ToString(), out _regCacheMode);
                }
                else
                {
                    if (int.TryParse(valueFromRegistry.ToString(), out _regCacheMode))
                    {
                        // 120 is 0x78, which sets bits 3 to 6, and 128 is 0x80, which sets bit 7.
                        // These are the same cache bits the Base CSP 4 card flags use. A parsed
                        // number that matches none of the four modes stays as it is.
                        if ((_regCacheMode == (int)CacheMode.TCOS3_PERSISTENT_CACHE) || (_regCacheMode == (int)CacheMode.TCOS3_EXACT_CACHE))
                        {
                            _regCacheMode |= 120;
                        }
                        else if ((_regCacheMode == (int)CacheMode.TCOS3_PERSISTENT_SMART_CACHE) || (_regCacheMode == (int)CacheMode.TCOS3_EXACT_SMART_CACHE))
                        {
                            _regCacheMode |= 128;
                        }
                    }
                }
                Debug.WriteLine("_regCacheMode: " + _regCacheMode);
                // Enum ToString gives the member name, or the plain number when no member has that
                // value.
                _myValues.Add(new KeyValuePair<string, string>(
                    CardManager.Properties.Strings.str_CardCFSectionCache,
                    ((TCosCacheMode)_regCacheMode).ToString()
                ));
            }
            else
            {
                // Throws if the version's IccType is null.
                if (myVersion.IccType.Equals("TCOS 3"))
                {
                    // Any other ICC type keeps the value from entry, which is 0 after a reset, so
                    // the row shows the TCosCacheMode text for 0.
                    _regCacheMode = (int)TCosCacheMode.TCOS3_CACHE_OFF;
                }
                Debug.WriteLine("_regCacheMode: " + _regCacheMode);
                _myValues.Add(new KeyValuePair<string, string>(
                    CardManager.Properties.Strings.str_CardCFSectionCache,
                    ((TCosCacheMode)_regCacheMode).ToString()
                ));
            }

            // A separator row between the cache settings and the pin cache row.
            _myValues.Add(new KeyValuePair<string, string>("------------", "------------"));

            valueFromRegistry = CardManager.HelperClass.GetValueFromRegistry(sReg, "GlobalachPinMode");
            if (valueFromRegistry != null)
            {
                if (int.TryParse(valueFromRegistry.ToString(), out _regPinCacheMode))
                {
                    // A parsed number outside NONE to SMART becomes UNKNOWN's value. Since it is
                    // then shown through PinCacheMode, the row text is PinCacheMode's name for
                    // that number, or the number itself. A number that fails to parse is 0 and is
                    // not range-checked.
                    if (_regPinCacheMode < (int)PinCacheMode.NONE || _regPinCacheMode > (int)PinCacheMode.SMART)
                    {
                        _regPinCacheMode = (int)TCOSGlobalPinCacheMode.UNKNOWN;
                    }
                }
            }
            
            Debug.WriteLine("_regPinCacheMode: " + _regPinCacheMode);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionPinCache,
                ((PinCacheMode)_regPinCacheMode).ToString()
            ));
        }

        /// <summary>
        /// Adds a heading row, then one row per driver file with its version. With a null or empty
        /// list it adds nothing and shows the missing-CSP notice instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDriverFileInfo()
        {
            Debug.WriteLine("DriverFileInfo");
            List<FileVersionInfo> driverFileInfo = HelperClass.Instance.GetDriverFileInfo();
            if (driverFileInfo != null && driverFileInfo.Count != 0)
            {
                _myValues.Add(new KeyValuePair<string, string>(
                    CardManager.Properties.Strings.tcos_driver,
                    ""
                ));
                Debug.WriteLine("driverFileInfo.Count: " + driverFileInfo.Count);
                foreach (FileVersionInfo item in driverFileInfo)
                {
                    _myValues.Add(new KeyValuePair<string, string>(
                        "--- " + item.FileName, 
                        item.FileVersion
                    ));
                }
            }
            else
            {
                _notificationView.DisplayNotification(
                    CardManager.Properties.Strings.str_MissingCSP,
                    NotificationType.Info
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogLevel(bool bActivate)
        {
            // Writes 4 for on and 0 for off. Errors, including a failed version read, are only
            // logged.
            Debug.WriteLine("bActivate: " + bActivate);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cManufacturer: " + manufacturer);
                // The same Gen4 or EC1 key that ReadRegistry reads LogLevel from.
                string sReg = CyteNoReg + "\\" + manufacturer + (versionInformation.IccType is "TCOS 2.3" or "TCOS 2.3D" or "TCOS 3" ? "\\EC1\\" : "\\Gen4\\");
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "LogLevel", bActivate ? 4 : 0);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPinPad(bool bActivate)
        {
            // Always writes under Gen4, the key ReadRegistry reads PinPad from for every ICC type.
            Debug.WriteLine("bActivate: " + bActivate);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cManufacturer: " + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4\\";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "PinPad", bActivate);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCacheMode(int Mode)
        {
            // Mode is stored unchanged. The extra bits ReadRegistry ORs in for TCOS 3.0 and Masked
            // cards exist only in the field and the row. Errors are only logged.
            Debug.WriteLine("Mode: " + Mode);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cSc: " + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4\\";
                switch (versionInformation.IccType)
                {
                    case "TCOS 2.3":
                    case "TCOS 2.3D":
                    case "TCOS 3":
                        sReg = CyteNoReg + "\\" + manufacturer + "\\EC1\\";
                        break;
                    default:
                        sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4\\";
                        break;
                }
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "CacheMode", Mode);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPinCacheMode(int Mode)
        {
            // Mode is written unchecked; a number outside NONE to SMART reads back as UNKNOWN.
            Debug.WriteLine("Mode: " + Mode);
            try
            {
                VersionInformation myVersion = _myVersion ?? new VersionInformation(_myCard);
                string manufacturer = string.IsNullOrEmpty(myVersion.Manufacturer) ? "SmartCards" : myVersion.Manufacturer;
                // The same Gen4 or EC1 key that ReadRegistry reads GlobalachPinMode from.
                CardManager.HelperClass.SetValueInRegistry(CyteNoReg + "\\" + manufacturer + (myVersion.IccType is "TCOS 2.3" or "TCOS 2.3D" or "TCOS 3" ? "\\EC1\\" : "\\Gen4\\"), "GlobalachPinMode", Mode);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }
    }
}
