using libSmartCard;
using libSmartCard.Types;
using CardManager.Classes;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for browsing the card's file system one directory at a time. The current path is
    /// kept in currentDir with '/' as separator: "/" is the MF, "/4101/4120" the DF 3F00/4101/4120.
    /// Nodes are the DFs and EFs of the current DF (FileBrowserItem: Name FID, Tag "DF"/"EF", Text
    /// the size or "records", Tooltip the node's path); below the MF the first node is "..".
    /// </summary>
    public class FileBrowserViewModel : INotifyPropertyChanged
    {
        //GLOBAL
        public Classes.Global GlobalIni;
        // WE BIND TO THIS TEXTBOX
        private string mFNodeName;
        private string currentDir;
        private string currentDirText;
        private List<FileBrowserItem> myNodes;

        private Classes.Notification notification;

        public string MFNodeName
        {
            get => mFNodeName;
            set
            { mFNodeName = value; OnPropertyChanged(); }
        }

        public string CurrentDir
        {
            get => currentDir;
            set { currentDir = value; OnPropertyChanged(); }
        }

        public string CurrentDirText
        {
            get => currentDirText;
            set { currentDirText = value; OnPropertyChanged(); }
        }

        public List<FileBrowserItem> MyNodes
        {
            get => myNodes;
            set { myNodes = value; OnPropertyChanged(); }
        }

        /// <summary>The card's last error (create, delete, listing); null when the last action worked.</summary>
        public Classes.Notification Notification
        {
            get => notification;
            set { notification = value; OnPropertyChanged(); }
        }

        /// <summary>Handed on to the file view popup for saving a file's content.</summary>
        public IFileSaver FileSaver { get; set; }

        /// <summary>Raised after each listing.</summary>
        public event Action DirectoryLoad;

        /// <summary>Open the node given (FileBrowserItem) in the file view popup.</summary>
        public ICommand FileCommand { get; }
        /// <summary>The node given (FileBrowserItem) with its properties in the file view popup.</summary>
        public ICommand FileDetailsCommand { get; }
        /// <summary>Delete the node given (FileBrowserItem) from the current DF.</summary>
        public ICommand DeleteCommand { get; }

        public FileBrowserViewModel()
        {
            FileCommand = FileDetailsCommand = new Command<FileBrowserItem>(ShowFile);
            DeleteCommand = new Command<FileBrowserItem>(Delete);
        }

        /// <summary>
        /// Removes every trailing '/' (the root "/" stays) and pads the display text to 18 characters.
        /// For example, "/4101/" becomes "/4101" and the display text "/4101" plus 13 spaces.
        /// </summary>
        private void PathChange(string sPath)
        {
            bool bPath = true;
            while (bPath)
            {
                if (sPath.Length > 1 && sPath.Substring(sPath.Length - 1, 1) == "/")
                {
                    sPath = sPath.Substring(0, sPath.Length - 1);
                    bPath = true;
                }
                else
                    bPath = false;
            }
            CurrentDir = sPath;
            // Padding makes short paths take a fixed width, while longer paths are left as they
            // are.
            CurrentDirText = currentDir.PadRight(18);
        }

        public void ListMF()
        {
            ListDirectory(false);
        }

        public void ListSubDir(string fileID)
        {
            // At the root or before any listing, the ID becomes the whole path, upper-cased, with
            // its leading '/'.
            if (currentDir == "/" || currentDir == null)
            {
                try
                {
                    PathChange("/" + fileID.ToUpper());
                    ListDirectory(true);
                }
                catch (Exception e)
                {
                    ListRoot(e);
                }
            }
            else if (fileID == "..")
            {
                // With the separator at index 0 the parent is the root, so the root listing is
                // shown.
                int pos = currentDir.LastIndexOf('/');
                if (pos == 0)
                    ListDirectory(false);
                else
                {
                    try
                    {
                        PathChange(currentDir.Substring(0, pos));
                        ListDirectory(true);
                    }
                    catch (Exception e)
                    {
                        // A failed subdirectory listing shows the root, so a listing stays on
                        // screen.
                        ListRoot(e);
                    }
                }
            }
            else
            {
                try
                {
                    // IDs are upper-cased so paths compare the same whatever case they were typed
                    // in.
                    PathChange(currentDir + "/" + fileID.ToUpper());
                    ListDirectory(true);
                }
                catch (Exception e)
                {
                    ListRoot(e);
                }
            }
        }
        
        /// <summary>
        /// Lists the current DF (isSubDir) or the MF (the path becomes "/"): its DFs, then its EFs
        /// with their size from the FCP. A DF the card cannot select throws (the callers then list
        /// the MF); any other error of the card is put into Notification.
        /// </summary>
        private void ListDirectory(bool isSubDir)
        {
            var nodes = new List<FileBrowserItem>();
            var card = GlobalIni?.MyCard;
            if (!isSubDir)
                PathChange("/");
            else
                nodes.Add(new FileBrowserItem { Name = "..", Tag = "DF", Text = "..", Tooltip = currentDir.Substring(0, Math.Max(1, currentDir.LastIndexOf('/'))) });
            Notification = card == null ? new Classes.Notification("No card", true, NotificationType.Fail) : null;
            CardResponse r = card?.SelectFilePath(currentDir);
            if (r != null && !r.Success)
            {
                if (isSubDir) throw new InvalidOperationException($"SELECT {currentDir}: {r.SW:X4}");
                Report(r);
            }
            if (r != null && r.Success)
            {
                string dir = currentDir == "/" ? "/" : currentDir + "/";
                foreach (string fid in card.ListDirectory(true))
                    nodes.Add(new FileBrowserItem { Name = fid, Tag = "DF", Text = "", Tooltip = dir + fid });
                foreach (string fid in card.ListDirectory(false))
                {
                    r = card.SelectFilebyID(fid, libPCSC.eFileInfo.FileInfo_FCP);
                    FCP fcp = r.Success ? card.getFCPFromData(r.Response) : null;
                    string text = fcp == null ? "" : (fcp.FileDescriptor & 0x07) != 0x01 ? "records" : fcp.FileSize + " bytes";
                    nodes.Add(new FileBrowserItem { Name = fid, Tag = "EF", Text = text, Tooltip = dir + fid });
                }
            }
            MyNodes = nodes;
            DirectoryLoad?.Invoke();
        }

        /// <summary>
        /// Creates a DF (or, with isFile, a transparent EF of 32 bytes, readable and writable by
        /// all) in the current DF, under the first FID from 1000 that is neither listed nor that of
        /// a DF on the current path (SELECT would find that DF), and lists again.
        /// </summary>
        public void Add(bool isFile = false)
        {
            var card = GlobalIni?.MyCard;
            if (card == null) return;
            ushort fid = 0x1000;
            while ((myNodes != null && myNodes.Any(n => n.Name == fid.ToString("X4"))) || (currentDir ?? "").Split('/').Contains(fid.ToString("X4")))
                fid++;
            CardResponse r = card.SelectFilePath(currentDir ?? "/");
            if (r.Success)
                r = card.createFile(isFile ? card.createBinaryFCP(32, fid, 0, LifeCycleStatus.OperationalActivated, InternalFileType.Transparent, false, false, ACL.Certificate_TCOS3)
                    : new FCP { FID = fid, FileDescriptor = 0x38, LifeCycle = (byte)LifeCycleStatus.OperationalActivated });
            Relist(r);
        }

        private void Delete(FileBrowserItem node)
        {
            var card = GlobalIni?.MyCard;
            if (card == null || node == null || node.Name == "..") return;
            CardResponse r = card.SelectFilePath(currentDir ?? "/");
            if (r.Success)
                r = card.deleteFile(node.Name);
            Relist(r);
        }

        /// <summary>Lists the current DF again (the MF if that fails), then shows the card's error of r.</summary>
        private void Relist(CardResponse r)
        {
            try { ListDirectory(currentDir != null && currentDir != "/"); }
            catch (Exception e) { ListRoot(e); }
            if (!r.Success) Report(r);
        }

        /// <summary>Lists the MF after a DF could not be listed, and shows why.</summary>
        private void ListRoot(Exception e)
        {
            ListDirectory(false);
            Notification = new Classes.Notification(e.Message, true, NotificationType.Fail);
        }

        private void Report(CardResponse r)
        {
            Notification = new Classes.Notification($"{r.Function}: {r.SW:X4}", true, NotificationType.Fail);
        }

        /// <summary>Opens the node in the file view popup over the current page (the MF's DFs and EFs, or those of the current DF).</summary>
        private void ShowFile(FileBrowserItem node)
        {
            if (node == null || node.Name == ".." || GlobalIni?.MyCard == null) return;
            var page = Shell.Current?.CurrentPage;
            _ = page?.ShowPopupAsync(new FileViewPopup(FileSaver, GlobalIni.MyCard, currentDir ?? "/", node.Name) { Title = node.Tooltip });
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
