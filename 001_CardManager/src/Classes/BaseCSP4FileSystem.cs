/*
 * Lists the files of the card's application directory, and asks for confirmation before a
 * deletion. Refresh selects the master file, then the directory given by
 * Client.DefaultPinHelper.AdfByteArray, and stores that directory's entries in MyFileEntries.
 * Delete only opens a popup whose actions name the chosen file.
 */
using libSmartCard;
using libSmartCard.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    public class BaseCSP4FileSystem
    {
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

        /// <summary>
        /// Null until the first Refresh that finds a card. It keeps its last value when Refresh
        /// finds no card object or no card present.
        /// </summary>
        private List<FileEntry> _myFileEntries;
        public List<FileEntry> MyFileEntries
        {
            get { return _myFileEntries; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myFileEntries = value;
            }
        }

        // ctor methode
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCSP4FileSystem(SmartCard myCard, VersionInformation myVersion)
        {
            this._myCard = myCard;
            this._myVersion = myVersion;
        }

        // refresh data
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            if ((_myCard != null) && (_myCard.CardPresent != false))
            {
                // The master file 3F00 is selected first, so the directory select that follows
                // starts from the same place, whatever was selected before.
                _myCard.SelectFileByID(new byte[] { 0x3F, 0x00 });
                _myCard.SelectFileByID(Client.DefaultPinHelper.AdfByteArray);
                Debug.WriteLine("");
                _myFileEntries = _myCard.GetFileEntriesForCurrentDF();
            }
        }

        // delete file
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(FileEntry f)
        {
            Debug.WriteLine("ID: " + f.MyID + " Tag: " + f.MyTag);
            // Nothing is deleted here. The OK and back actions carry "CSP4FileSystem_Back:" plus
            // the file's ID and tag, separated by "::". For example, ID 4 and tag 1 give
            // "CSP4FileSystem_Back:4::1", which lets the action tell which file was meant.
            CardManager.PopupContainer popupContainer = new CardManager.PopupContainer(
                CardManager.Properties.Strings.str_NextBackup,
                Client.Instance.ActivePin.Active,
                new Tuple<string, string>(
                    CardManager.Properties.Strings.str_Loading + " " + CardManager.Properties.Strings.str_FileSystem,
                    "CSP4FileSystem_Back:" + f.MyID + "::" + f.MyTag
                ),
                CardManager.Properties.Strings.str_FirmwareBackupHintCSP4,
                new Tuple<string, string>("OK", "CSP4FileSystem_Back:" + f.MyID + "::" + f.MyTag),
                "CSP4FileSystem_Cancel"
            );
            Global.Instance.CurrentPageActivityIndicator.ShowActivityIndicator(popupContainer);
        }
    }
}
