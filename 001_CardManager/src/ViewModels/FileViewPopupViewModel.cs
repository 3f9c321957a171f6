using CardManager.Classes;
using CommunityToolkit.Maui.Storage;
using libPCSC;
using libSmartCard;
using libSmartCard.Types;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for the file view popup: the file FID in the DF AFID (a path from the MF, "/" for
    /// the MF), its FCP, access rights and content as hex views, and the notification to display.
    /// </summary>
    public class FileViewPopupViewModel : INotifyPropertyChanged
    {
        //GLOBAL
        public Classes.Global GlobalIni;

        private SmartCard myCard;
        private FCP fileFCP;
        private HexView controlParameterHexView, accessRightsHexView;
        private List<HexView> contentHexViewList;
        public IFileSaver fileSaver;
        /// <summary>The content read (a record EF's records one after the other); requestedFileLen is the size the FCP gives.</summary>
        public byte[] File;
        public int requestedFileLen;
        public bool isEf;

        public SmartCard MyCard { set => myCard = value; }
        public string AFID { get; set; }
        public string FID { get; set; }
        public FCP FileFCP { get => fileFCP; set { fileFCP = value; OnPropertyChanged(); } }
        public HexView ControlParameterHexView { get => controlParameterHexView; set { controlParameterHexView = value; OnPropertyChanged(); } }
        public HexView AccessRightsHexView { get => accessRightsHexView; set { accessRightsHexView = value; OnPropertyChanged(); } }
        public List<HexView> ContentHexViewList { get => contentHexViewList; set { contentHexViewList = value; OnPropertyChanged(); } }
        public string FileContent => File == null ? null : libPCSC.HelperClass.HexValuesToHexString(File);
        /// <summary>Folder the content is saved to (the user's documents folder unless set).</summary>
        public string AppStorageDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

        private Classes.Notification notification;
        /// <summary>
        /// Raises a change only when a new Notification is assigned. Changes inside the assigned
        /// object are not reported from here.
        /// </summary>
        public Classes.Notification Notification
        {
            get => notification;
            set { notification = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Selects the file (SELECT with FCP) and reads a transparent EF whole or a record EF record by
        /// record (one hex view each); the card's error goes into Notification.
        /// </summary>
        public void ReadFile()
        {
            CardResponse r = myCard.SelectFilePath(AFID);
            if (r.Success)
                r = myCard.SelectFilebyID(FID, eFileInfo.FileInfo_FCP);
            if (!r.Success) { Fail(r); return; }
            FileFCP = myCard.getFCPFromData(r.Response) ?? new FCP();
            ControlParameterHexView = new HexView("FCP", r.Response);
            AccessRightsHexView = new HexView("ACL", FileFCP.SecurityAttributes ?? new byte[0]);
            isEf = FileFCP.FileDescriptor != 0x38;
            if (!isEf) return;
            bool records = (FileFCP.FileDescriptor & 0x07) != 0x01;
            var list = new List<HexView>();
            var all = new List<byte>();
            for (int nr = 1; records || nr == 1; nr++)
            {
                r = records ? myCard.readRecord(nr) : myCard.readBinaryFile();
                if (!r.Success) break;
                list.Add(new HexView(records ? $"{FID}.{nr}" : FID, r.Response));
                all.AddRange(r.Response);
            }
            File = all.ToArray();
            requestedFileLen = records ? File.Length : FileFCP.FileSize;
            ContentHexViewList = list;
            if (!r.Success && !(records && r.SW == 0x6A83)) Fail(r);
        }

        private void Fail(CardResponse r) => Notification = new Classes.Notification($"{r.Function}: {r.SW:X4}", true, NotificationType.Fail);

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name comes from CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
