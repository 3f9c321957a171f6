using System.Collections;
using System.Collections.ObjectModel;
using CardManager.Classes;
using libSmartCard;
using libSmartCard.Utility;

namespace CardManager.ViewModels
{
    /// <summary>View model of the Smart APDU page: the script and the card it goes to.</summary>
    public class SmartApduViewModel : BaseViewModel
    {
        /// <summary>Targets for saving the output (IFileSaver puts a relative name in the documents folder).</summary>
        public static IList savePaths = new ObservableCollection<string> { "SmartApdu_Output.txt" };
        /// <summary>The script files opened in this run (the recent scripts).</summary>
        public static IList scriptPaths = new ObservableCollection<string>();
        private static readonly SmartApduLogger logger = new SmartApduLogger();
        private string script;

        /// <summary>The APDUs to send, hex, one per line.</summary>
        public string Script
        {
            get => script;
            set { script = value; OnPropertyChanged(); }
        }

        /// <summary>Global's current card (null: none), with the page's logger set on it.</summary>
        public SmartCard _smartCard
        {
            get
            {
                var card = Global.Instance.MyCard;
                if (card != null) card.Logger = logger;
                return card;
            }
        }
    }
}
