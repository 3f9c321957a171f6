/*
 * Feeds the main page with the PC/SC reader lists and the facts of the current card, all taken
 * from GlobalIni. LoadReaders fills Readers and EmptyReaders from the factory. ChangeReader hands
 * the selected reader's name to Global and then calls UpdateCardInfo, which re-reads every card
 * field from Global's card. Each setter raises PropertyChanged with its own property name.
 */
using libSmartCard.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    public class MainPageViewModel : INotifyPropertyChanged
    {
        //GLOBAL
        public Classes.Global GlobalIni;

        private List<ReaderListItem> readers;
        public List<ReaderListItem> Readers
        {
            get => readers;
            set { readers = value; OnPropertyChanged(); }
        }

        private List<ReaderListItem> emptyReaders;
        public List<ReaderListItem> EmptyReaders
        {
            get => emptyReaders;
            set { emptyReaders = value; OnPropertyChanged(); }
        }

        private ReaderListItem selectedReader;

        public ReaderListItem SelectedReader
        {
            get => selectedReader;
            set { selectedReader = value; OnPropertyChanged(); }
        }

        private string cardnumber;

        public string Cardnumber
        {
            get => cardnumber;
            set { cardnumber = value; OnPropertyChanged(); }
        }

        private string cardtype;

        public string Cardtype
        {
            get => cardtype;
            set { cardtype = value; OnPropertyChanged(); }
        }

        private string chipType;

        public string ChipType
        {
            get => chipType;
            set { chipType = value; OnPropertyChanged(); }
        }

        private string aTR;

        public string ATR
        {
            get => aTR;
            set { aTR = value; OnPropertyChanged(); }
        }

        private string freememory;

        public string Freememory
        {
            get => freememory;
            set { freememory = value; OnPropertyChanged(); }
        }

        private string cardmemory;

        public string Cardmemory
        {
            get => cardmemory;
            set { cardmemory = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Shows the literal "TCOSVersion" until UpdateCardInfo first runs; afterwards it holds the
        /// card's OS version, or null without a card.
        /// </summary>
        private string tCOSVersion = "TCOSVersion";

        public string TCOSVersion
        {
            get => tCOSVersion;
            set { tCOSVersion = value; OnPropertyChanged(); }
        }

        #region Methods

        /// <summary>
        /// Lists the PC/SC readers again (CardFactory.ListReaders); EmptyReaders are those without a card.
        /// </summary>
        public void LoadReaders()
        {
            // GlobalIni must be set, as it is dereferenced without a null check; Cast throws if
            // any listed item is not a ReaderListItem, and ToList takes one snapshot so both lists
            // share the same item objects.
            var all = GlobalIni.MyFactory.ListReaders().Cast<ReaderListItem>().ToList();
            EmptyReaders = all.Where(r => r.IsEmpty).ToList();
            Readers = all;
        }

        /// <summary>
        /// Global switches to the card in the selected reader, then the card fields show that card.
        /// </summary>
        public void ChangeReader()
        {
            // With no reader selected, null is passed as the reader name.
            GlobalIni.ChangeReader(selectedReader?.ReaderName);
            UpdateCardInfo();
        }

        /// <summary>
        /// Reads the card fields from Global's current card; with no card they are empty.
        /// </summary>
        public void UpdateCardInfo()
        {
            var card = GlobalIni?.MyCard;
            // Each call overwrites every field; with no card, every field becomes null.
            Cardnumber = card?.getCardNumber();
            Cardtype = card?.getCardType();
            ATR = card?.getATRAsString();
            ChipType = card?.GetChipType();
            // A null card or a negative memory value both leave the field null, so for example -1
            // shows as empty while 4096 shows as "4096".
            Cardmemory = card?.GetCardMemory() is int total && total >= 0 ? total.ToString() : null;
            Freememory = card?.GetFreeMemory() is int free && free >= 0 ? free.ToString() : null;
            TCOSVersion = card?.GetOSVersion();
        }
        #endregion Methods
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
