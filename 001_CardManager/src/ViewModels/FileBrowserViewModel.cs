using CommunityToolkit.Maui.Core.Extensions;
using libSmartCard;
using libSmartCard.Utility;
using Microsoft.Maui.Controls;
using CardManager.Classes;
using CardManager.CustomControls;
using CardManager.Translate;
using CardManager.ViewModels;
using CardManager.Controls;
using CardManager.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for browsing the card's file system one directory at a time. The current path is
    /// kept in currentDir with '/' as separator.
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

        private browserCache myCache;

        public string MFNodeName
        {
            set
            { mFNodeName = value; OnPropertyChanged(); }
        }

        public string CurrentDir
        {
            set { currentDir = value; OnPropertyChanged(); }
        }

        public string CurrentDirText
        {
            set { currentDirText = value; OnPropertyChanged(); }
        }

        public List<FileBrowserItem> MyNodes
        {
            set { myNodes = value; OnPropertyChanged(); }
        }
        
        public browserCache MyCache
        {
            set { myCache = value; OnPropertyChanged(); }
        }
        
        /// <summary>
        /// Removes every trailing '/' and pads the display text to 18 characters. For example,
        /// "/3F00/" becomes "/3F00" and the display text "/3F00" plus 13 spaces. The fields are
        /// written directly, so no change is raised. An empty path or one made only of slashes
        /// fails on Substring.
        /// </summary>
        private void PathChange(string sPath)
        {
            bool bPath = true;
            while (bPath)
            {
                if (sPath.Substring(sPath.Length - 1, 1) == "/")
                {
                    sPath = sPath.Substring(0, sPath.Length - 1);
                    bPath = true;
                }
                else
                    bPath = false;
            }
            currentDir = sPath;
            currentDirText = currentDir;
            // Padding makes short paths take a fixed width, while longer paths are left as they
            // are.
            while (currentDirText.Length < 18)
                currentDirText += " ";
        }

        public void ListMF()
        {
            ListDirectory(false);
        }

        public void ListSubDir(string fileID)
        {
            // At the root or before any listing, the ID becomes the whole path. It is upper-cased
            // and gets no leading '/'.
            if (currentDir == "/" || currentDir == null)
            {
                currentDir = fileID.ToUpper();
                ListDirectory(true);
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
                    catch
                    {
                        // The same path is set again and listed as the root, so a failed
                        // subdirectory listing still leaves a listing on screen.
                        PathChange(currentDir.Substring(0, pos));
                        ListDirectory(false);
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
                catch
                {
                    PathChange(currentDir + "/" + fileID.ToUpper());
                    ListDirectory(false);
                }
            }
        }
        
        /// <summary>
        /// Builds an empty list. Only the root case stores it, and it writes the field, so no
        /// change is raised for MyNodes.
        /// </summary>
        private void ListDirectory(bool isSubDir)
        {
            var nodes = new List<FileBrowserItem>();
            
            if (!isSubDir)
            {
                myNodes = nodes;
            }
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
