using CommunityToolkit.Maui.Core.Extensions;
using UraniumUI.Material.Controls;
using libSmartCard.Utility;
using libSmartCard.UI;
using CardManager.Classes;
using CardManager.CustomControls;
using CardManager.Popups;
using CardManager.Translate;
using CardManager.Pages;
using CardManager.ViewModels;
using System.Windows;
using CardManager.Maui.Classes;
using libSmartCard.Version;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for the main page. It holds the reader lists and the details of the card in the
    /// selected reader.
    /// </summary>
    public class MainPageViewModel : INotifyPropertyChanged
    {
        //GLOBAL
        public Classes.Global GlobalIni;

        private List<ReaderListItem> readers;
        /// <summary>
        /// Assigning a new list raises a change, but changing its contents does not.
        /// </summary>
        public List<ReaderListItem> Readers
        {
            set { readers = value; OnPropertyChanged(); }
        }

        private List<ReaderListItem> emptyReaders;
        public List<ReaderListItem> EmptyReaders
        {
            set { emptyReaders = value; OnPropertyChanged(); }
        }

        private ReaderListItem selectedReader;

        /// <summary>
        /// Raises a change even when the same reader is assigned again, since the setter does not
        /// compare values.
        /// </summary>
        public ReaderListItem SelectedReader
        {
            set { selectedReader = value; OnPropertyChanged(); }
        }

        private string cardnumber;

        public string Cardnumber
        {
            set { cardnumber = value; OnPropertyChanged(); }
        }

        private string cardtype;

        public string Cardtype
        {
            set { cardtype = value; OnPropertyChanged(); }
        }

        private string chipType;

        public string ChipType
        {
            set { chipType = value; OnPropertyChanged(); }
        }

        private string aTR;

        public string ATR
        {
            set { aTR = value; OnPropertyChanged(); }
        }

        private string freememory;

        public string Freememory
        {
            set { freememory = value; OnPropertyChanged(); }
        }

        private string cardmemory;

        public string Cardmemory
        {
            set { cardmemory = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Starts as the literal text "TCOSVersion", so the view shows that text until a real value
        /// is assigned.
        /// </summary>
        private string tCOSVersion = "TCOSVersion";

        public string TCOSVersion
        {
            set { tCOSVersion = value; OnPropertyChanged(); }
        }

        #region Methods

        /// <summary>
        /// The body is empty, so switching readers here does not refresh the card fields.
        /// </summary>
        public void ChangeReader()
        {
        }

        /// <summary>
        /// The body is empty, so the card fields keep whatever values were last assigned.
        /// </summary>
        public void UpdateCardInfo()
        {
        }
        #endregion Methods
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter raises this with its own property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
