/*
 * Gathers the Base CSP 4 driver settings as label and value rows in MyValues, and writes single
 * settings back to the registry. ReadRegistry runs from the constructor, Refresh and CheckGAKPcfg.
 * It first adds the driver file versions, then reads PinPad, KeyGen, LogLevel, TCOSCacheMode,
 * CacheMode and GlobalachPinMode from the manufacturer's Gen4 key, keeping each one in a field and
 * a row. CheckCardCF reads the same settings from the card's configuration file E003 and
 * overwrites the values of the matching rows, so the list must already be filled. The Set methods
 * only write the registry; the fields and rows stay as they are until the next refresh.
 */
using libPCSC;
using libSmartCard;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    public partial class BaseCSP4Config
    {
        /// <summary>
        /// AddDriverFileInfo uses this when no driver file is found. If it is null on that path,
        /// the call throws; the constructor catches that and only logs it.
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
        /// The card used to build VersionInformation when no version is given, and the card that
        /// CheckCardCF reads from, so CheckCardCF needs it non-null.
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

        /// <summary>
        /// When set, its Manufacturer picks the registry key. When null, each read or write builds
        /// a new VersionInformation from MyCard.
        /// </summary>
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

        /// <summary>
        /// The rows are in ReadRegistry's order: the driver heading and file rows, PinPad, KeyGen,
        /// LogLevel, TCOS cache, cache, a dashed separator, then pin cache. CheckCardCF finds rows
        /// by their label text.
        /// </summary>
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
        /// Reset to false before each read. ReadRegistry adds the PinPad row only while this field
        /// is false.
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

        /// <summary>
        /// True only for a registry LogLevel that is an int equal to 4, or for flag bit 0x4 on the
        /// card.
        /// </summary>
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
        /// Comes from the TCOSCacheMode registry text, or from flag bit 0x80 on the card.
        /// </summary>
        private bool _regTCOSCacheMode;
        public bool RegTCOSCacheMode
        {
            get { return _regTCOSCacheMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regTCOSCacheMode = value;
            }
        }

        /// <summary>
        /// A number, not a flag. It is the registry's CacheMode parsed as an int, or bits 3 to 6 of
        /// the card's setup flags, so a value from the card lies between 0 and 15.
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
        /// Field behind KeyGen. It comes from the KeyGen registry text or from flag bit 0x100 on
        /// the card, and SetGAKP writes it back.
        /// </summary>
        private bool _regKeyGen;
        public bool KeyGen
        {
            get { return _regKeyGen; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _regKeyGen = value;
            }
        }

        /// <summary>
        /// Comes from the GlobalachPinMode registry value, or from the whole value of the card's
        /// online status file cache mode ID.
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
        private string CacheReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Calais\SmartCards\TCOS4\CachingMode";
        private string Tcos23 = @"c:\windows\system32\t7816.dll";
        private string Tcos23d = @"c:\windows\system32\t7816d.dll";
        private string Tcos3 = @"c:\windows\system32\t7816t3.dll";

        /// <summary>
        /// Fills MyValues at once through ReadRegistry. Any exception is only written to the debug
        /// output, so after a failed read the list holds just the rows added before the failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCSP4Config(NotificationView notificationView, SmartCard myCard, VersionInformation myVersion)
        {
            try
            {
                _notificationView = notificationView;
                _myCard = myCard;
                _myVersion = myVersion;
                // The list has to exist before ReadRegistry, because AddDriverFileInfo adds to it
                // first.
                _myValues = new List<KeyValuePair<string, string>>();
                ReadRegistry();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets every setting to its default and rebuilds the rows. Unlike the constructor, it
        /// catches nothing, so a registry or card error reaches the caller and can leave the list
        /// partly filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            _regPinPad = false;
            _regTCOSCacheMode = false;
            _regLogLevel = false;
            _regCacheMode = 0;
            _regKeyGen = false;
            _regPinCacheMode = 0;
            // Needed because ReadRegistry only appends; without it, each refresh would repeat
            // every row.
            _myValues.Clear();
            ReadRegistry();
        }

        /// <summary>
        /// Appends after whatever MyValues already holds. A missing value keeps its field as it was
        /// on entry, which is the default after a reset. An unparsable value sets the field to
        /// false or 0, because TryParse stores the default on failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadRegistry()
        {
            // Driver rows are added first, so they head the list.
            AddDriverFileInfo();
            VersionInformation versionInformation;
            if (_myVersion != null)
            {
                versionInformation = _myVersion;
            }
            else
            {
                versionInformation = new VersionInformation(_myCard);
            }
            string manufacturer = versionInformation.Manufacturer;
            // With no manufacturer name, the key becomes
            // HKEY_LOCAL_MACHINE\SOFTWARE\CyteNo\CSP\SmartCards\Gen4. Every Set method uses the
            // same fallback, so reads and writes meet in one key.
            if (String.IsNullOrEmpty(manufacturer))
            {
                manufacturer = "SmartCards";
            }
            Debug.WriteLine("text: " + manufacturer);
            Debug.WriteLine("cSc: " + versionInformation.IccType);
            string sReg = CyteNoReg + @"\" + manufacturer + @"\Gen4";
            string pinPadValue = null;
            Debug.WriteLine("sReg: " + sReg);
            // PinPad counts as on only when its text is "true" in any letter case. A value whose
            // text is "1" reads as off.
            object valueFromRegistry = CardManager.HelperClass.GetValueFromRegistry(sReg, "PinPad");
            if (valueFromRegistry != null)
            {
                pinPadValue = valueFromRegistry.ToString();
            }
            // Each caller enters with _regPinPad false: the field default in the constructor, and
            // a reset in Refresh and CheckGAKPcfg. So this branch runs and the PinPad row is added
            // on every read.
            if (!_regPinPad)
            {
                if (pinPadValue != null)
                {
                    _regPinPad = pinPadValue.Equals("true", StringComparison.OrdinalIgnoreCase);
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
            // bool.TryParse accepts only "true" or "false", in any case. Other text such as "1"
            // sets _regKeyGen to false; a missing value leaves it unchanged.
            object valueFromRegistry2 = CardManager.HelperClass.GetValueFromRegistry(sReg, "KeyGen");
            if (valueFromRegistry2 != null)
            {
                bool.TryParse(valueFromRegistry2.ToString(), out _regKeyGen);
            }
            Debug.WriteLine("_regKeyGen: " + _regKeyGen);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionKeyGen,
                _regKeyGen.ToString()
            ));
            object valueFromRegistry3 = CardManager.HelperClass.GetValueFromRegistry(sReg, "LogLevel");
            // Only an int counts: a string "4" fails the type test and leaves _regLogLevel as it
            // was. The value 4 is what SetLogLevel writes for on; any other number reads as off.
            if (valueFromRegistry3 != null && valueFromRegistry3 is int)
            {
                if ((int)valueFromRegistry3 == 4)
                {
                    _regLogLevel = true;
                }
                else
                {
                    _regLogLevel = false;
                }
            }
            Debug.WriteLine("_regLogLevel: " + _regLogLevel);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionLogLevel,
                _regLogLevel.ToString()
            ));
            // Follows the same parse rules as KeyGen: "True" gives true, any other text gives
            // false, and a missing value keeps the field.
            object valueFromRegistry4 = CardManager.HelperClass.GetValueFromRegistry(sReg, "TCOSCacheMode");
            if (valueFromRegistry4 != null)
            {
                bool.TryParse(valueFromRegistry4.ToString(), out _regTCOSCacheMode);
            }
            Debug.WriteLine("_regTCOSCacheMode: " + _regTCOSCacheMode);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionTCOSCache,
                _regTCOSCacheMode.ToString()
            ));
            // int.TryParse stores 0 on failure, so text that is not a number reads as cache mode
            // 0.
            object valueFromRegistry5 = CardManager.HelperClass.GetValueFromRegistry(sReg, "CacheMode");
            if (valueFromRegistry5 != null)
            {
                int.TryParse(valueFromRegistry5.ToString(), out _regCacheMode);
            }
            Debug.WriteLine("_regCacheMode: " + _regCacheMode);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionCache,
                _regCacheMode.ToString()
            ));
            // Separates the cache settings from the pin cache row. Its label matches none of the
            // labels CheckCardCF looks for, so the card never overwrites it.
            _myValues.Add(new KeyValuePair<string, string>("------------", "------------"));
            // Follows the same int rules as CacheMode: text that fails to parse gives 0, and a
            // missing value keeps the field.
            object valueFromRegistry6 = CardManager.HelperClass.GetValueFromRegistry(sReg, "GlobalachPinMode");
            if (valueFromRegistry6 != null)
            {
                int.TryParse(valueFromRegistry6.ToString(), out _regPinCacheMode);
            }
            Debug.WriteLine("_regPinCacheMode: " + _regPinCacheMode);
            _myValues.Add(new KeyValuePair<string, string>(
                CardManager.Properties.Strings.str_CardCFSectionPinCache,
                _regPinCacheMode.ToString()
            ));
        }

        /// <summary>
        /// Adds a heading row with an empty value, then one row per driver file, labeled "--- "
        /// plus the file's name and valued with its version text. With a null or empty list it adds
        /// no rows and shows the missing-CSP notice instead, and the read then continues.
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

        /// <summary>
        /// Lets the values from the card's configuration file replace the registry values in the
        /// fields and rows. It only rewrites rows that already exist, so ReadRegistry must have
        /// filled the list first. Nothing is caught here, so card errors reach the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckCardCF()
        {
            Debug.WriteLine("Reading CF");
            // The master file 3F00 is selected before E003, so the select of E003 always starts
            // from the same place, whatever was selected before.
            _myCard.SelectFileByID(new byte[] { 63, 0 });
            _myCard.SelectFileByID(new byte[] { 224, 3 });
            byte[] cardCF = _myCard.ReadBinary(62, 0, 0);
            int configValue = GetConfigValue(cardCF, ConfigID.IDHID_SETUP_I_FLAGS);
            Debug.WriteLine("FSetupFlags: " + configValue);
            // GetConfigValue returns -1 for a missing ID. In that case every setting keeps the
            // value read from the registry.
            if (configValue >= 0)
            {
                // Example: with flags 0x1A6, bits 0x2, 0x4, 0x80 and 0x100 are all set, so PinPad,
                // LogLevel, TCOS cache and KeyGen all come out true.
                _regPinPad = (configValue & 2) != 0;
                _regLogLevel = (configValue & 4) != 0;
                // Bits 3 to 6 hold the cache mode; for example, flags 0x1A6 give 4.
                _regCacheMode = (configValue & 0x78) >> 3;
                _regTCOSCacheMode = (configValue & 0x80) != 0;
                _regKeyGen = (configValue & 0x100) != 0;
            }
            // This ID's value is used whole as the pin cache mode. As with the flags, -1 keeps the
            // registry value.
            configValue = GetConfigValue(cardCF, ConfigID.IDHID_ONLINE_STATUS_FILE_CACHE_MODE);
            Debug.WriteLine("GlobalFileCacheMode: " + configValue);
            if (configValue >= 0)
            {
                _regPinCacheMode = configValue;
            }
            // The rows of the list show the card's values in place of the registry's.
            var values = new Dictionary<string, object>
            {
                [CardManager.Properties.Strings.str_CardCFSectionPinPad] = _regPinPad,
                [CardManager.Properties.Strings.str_CardCFSectionKeyGen] = _regKeyGen,
                [CardManager.Properties.Strings.str_CardCFSectionLogLevel] = _regLogLevel,
                [CardManager.Properties.Strings.str_CardCFSectionTCOSCache] = _regTCOSCacheMode,
                [CardManager.Properties.Strings.str_CardCFSectionCache] = _regCacheMode,
                [CardManager.Properties.Strings.str_CardCFSectionPinCache] = _regPinCacheMode,
            };
            // ToString gives the same text form ReadRegistry writes: "True" or "False" for bools,
            // decimal digits for ints. Rows whose label is not a key here, such as the driver rows
            // and the separator, stay as they are, and no new row is ever added.
            for (int i = 0; i < _myValues.Count; i++)
                if (values.TryGetValue(_myValues[i].Key, out object value))
                    _myValues[i] = new KeyValuePair<string, string>(_myValues[i].Key, value.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckGAKPcfg()
        {
            // Same reset and re-read as Refresh.
            _regPinPad = false;
            _regTCOSCacheMode = false;
            _regLogLevel = false;
            _regCacheMode = 0;
            _regKeyGen = false;
            _regPinCacheMode = 0;
            _myValues.Clear();
            ReadRegistry();
        }

        /// <summary>
        /// Writes PinPad as a bool under the Gen4 key that ReadRegistry reads. Errors, including a
        /// failure to build VersionInformation, are only logged, so the caller can't tell whether
        /// the write happened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPinPad(bool bActivate)
        {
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
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "PinPad", bActivate);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the int 4 for on and 0 for off, matching ReadRegistry, which reads on only for an
        /// int equal to 4. Errors are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogLevel(bool bActivate)
        {
            Debug.WriteLine("bActivate: " + bActivate);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cManufacturer" + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "LogLevel", bActivate ? 4 : 0);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the bool under TCOSCacheMode in the same Gen4 key. The field and the row keep
        /// their old value until a refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTCOSCacheMode(bool bActivate)
        {
            Debug.WriteLine("bActivate: " + bActivate);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cManufacturer" + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "TCOSCacheMode", bActivate);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Mode is written as given, with no range check; ReadRegistry parses it back from its
        /// text. Errors are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCacheMode(int Mode)
        {
            Debug.WriteLine("Mode: " + Mode);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cManufacturer" + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "CacheMode", Mode);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Only opens a confirmation popup; it changes nothing itself. OK and back both report the
        /// action "CheckCardCF_Back" and cancel reports "CheckCardCF_Cancel". A tap on the
        /// background does not close it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCardCF()
        {
            CardManager.PopupContainer popupContainer = new CardManager.PopupContainer(
                CardManager.Properties.Strings.str_NextBackup,
                Client.Instance.ActivePin.Active,
                new Tuple<string, string>(
                    CardManager.Properties.Strings.str_Loading + " " + CardManager.Properties.Strings.str_ContainerAndSettings,
                    "CheckCardCF_Back"
                ),
                CardManager.Properties.Strings.str_FirmwareBackupHintCSP4,
                new Tuple<string, string>("OK", "CheckCardCF_Back"),
                "CheckCardCF_Cancel"
            );
            Global.Instance.CurrentPageActivityIndicator.ShowActivityIndicator(
                popupContainer,
                null,
                printchar: false,
                closeOnBackgroundTap: false
            );
        }

        /// <summary>
        /// Writes the KeyGen value that ReadRegistry reads into _regKeyGen. Errors are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetGAKP(bool bActive)
        {
            Debug.WriteLine("bActive: " + bActive);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = versionInformation.Manufacturer;
                if (string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = "SmartCards";
                }
                Debug.WriteLine("cSc: " + manufacturer);
                string sReg = CyteNoReg + "\\" + manufacturer + "\\Gen4";
                Debug.WriteLine(sReg);
                CardManager.HelperClass.SetValueInRegistry(sReg, "KeyGen", bActive);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPinCacheMode(int Mode)
        {
            // Mode is written unchecked. Errors, including a failure to read the version, are only
            // logged.
            Debug.WriteLine("Mode: " + Mode);
            try
            {
                VersionInformation versionInformation = ((_myVersion == null) ? new VersionInformation(_myCard) : _myVersion);
                string manufacturer = string.IsNullOrEmpty(versionInformation.Manufacturer) ? "SmartCards" : versionInformation.Manufacturer;
                // The same Gen4 key that ReadRegistry reads GlobalachPinMode from.
                CardManager.HelperClass.SetValueInRegistry(CyteNoReg + "\\" + manufacturer + "\\Gen4", "GlobalachPinMode", Mode);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The value of the ID in the card's configuration file E003 (entries: id, length, value big-endian); -1 when
        /// the ID is absent.
        /// </summary>
        private int GetConfigValue(byte[] configFile, ConfigID id)
        {
            // Walks the entries: an id byte, a length byte, then that many value bytes. The walk
            // stops at an id of 0 or when no length byte is left. An entry that runs past the end
            // of the array is not returned, and the step over it ends the walk, so the result is
            // -1. Example: bytes 07 02 01 A6 00 give 0x01A6 = 422 for id 7, and a zero-length
            // entry gives 0.
            for (int i = 0; configFile != null && i + 1 < configFile.Length && configFile[i] != 0; i += 2 + configFile[i + 1])
                if (configFile[i] == (byte)id && i + 2 + configFile[i + 1] <= configFile.Length)
                    return configFile.Skip(i + 2).Take(configFile[i + 1]).Aggregate(0, (v, b) => v << 8 | b);
            return -1;
        }
    }
}
