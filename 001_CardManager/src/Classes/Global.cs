/*
 * Keeps one shared set of card objects for the whole program: the card factory, the current smart
 * card, its version information and the reader choice. The instance is built on the first use of
 * Instance. Its constructor reads the default reader, takes a card from that reader or from any
 * reader, builds the version, starts the factory's monitor and subscribes to reader changes.
 * ChangeReader and the reader-change handler swap the card, forget the logged-in PIN and rebuild
 * the version. Code that held an earlier MyCard or MyVersion keeps the old objects.
 */
using libSmartCard;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    public partial class Global
    {
        /// <summary>
        /// Created on demand by CheckInstance and replaced entirely by ReInit.
        /// </summary>
        private static Global instance;

        private CardFactory myFactory;
        private SmartCard myCard;
        private VersionInformation myVersion;

        /// <summary>
        /// Null means no PIN is logged in. It is set back to null whenever the card or the reader
        /// changes.
        /// </summary>
        private byte? loggedInPinID;

        public PageActivityIndicator CurrentPageActivityIndicator;
        /// <summary>
        /// Null means no reader was chosen, so any shared card is used.
        /// </summary>
        private string CurrentSReader;

        public static Global Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                CheckInstance();
                return instance;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckInstance()
        {
            if (instance == null)
            {
                instance = new Global();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReInit()
        {
            // Builds a whole new instance: the default reader is read again, a new factory takes a
            // card, and another monitor is started.
            instance = new Global();
        }

        public CardFactory MyFactory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return myFactory;
            }
        }

        public SmartCard MyCard
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return myCard;
            }
        }

        public VersionInformation MyVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return myVersion;
            }
        }

        /// <summary>The reader Global works on: the one picked, else the one of the card it took (null: none).</summary>
        public string CurrentReader => CurrentSReader ?? myCard?.ReaderName;

        /// <summary>The other version's lock on single card commands (the Base CSP 4 logging switch asks it); this version has none.</summary>
        public bool DisableSingleCommands => false;

        public byte? LoggedInPinID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                loggedInPinID = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Global()
        {
            // Must come first, because it sets CurrentSReader, which decides below which card to
            // take.
            LoadSettings();
            myFactory = new CardFactory();
            if (CurrentSReader == null)
            {
                myCard = myFactory.GetSharedCard();
            }
            else
            {
                myCard = myFactory.GetSharedSmartCard(CurrentSReader);
            }
            MakeMyVersionAndGlobals();
            myFactory.InitMonitor();
            // Subscribed only after the card and version exist, so the handler can't run on a
            // half-built instance.
            myFactory.ReaderChanged += OnReaderChange;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MakeMyVersionAndGlobals()
        {
            // With no card, myVersion keeps its earlier value and no globals are set.
            if (myCard != null)
            {
                myVersion = new VersionInformation(myCard);
                myCard.SetGlobals();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReloadPins()
        {
            if (myCard != null)
            {
                myCard.SetGlobals();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSettings()
        {
            CurrentSReader = HelperClass.GetDefaultReader();
            loggedInPinID = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeReader(string sReader)
        {
            // A null reader means any card. Nothing happens while the factory is missing.
            Debug.WriteLine("sReader: " + sReader);
            if (myFactory != null)
            {
                CurrentSReader = sReader;
                if (sReader == null)
                {
                    myCard = myFactory.GetSharedCard();
                }
                else
                {
                    myCard = myFactory.GetSharedSmartCard(CurrentSReader);
                }
                loggedInPinID = null;
                MakeMyVersionAndGlobals();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReaderChange(object sender, ReaderChangedArgs e)
        {
          
            // Order matters: the card is chosen again first, then the login state and the
            // factory's login list are dropped and the version is rebuilt. Only after that is the
            // change passed to HelperClass with the current page path.
            HelperClass.Instance.SetTraceFlags();

            Debug.WriteLine("OnReaderChange CurrentSReader: " + CurrentSReader);
            SetSmartCardReader();
            loggedInPinID = null;
            myFactory.myListLogin = null;
            MakeMyVersionAndGlobals();
            HelperClass.Instance.HandleSmartCardEvents(e.Changed, Client.Instance.CurrentPathOnPage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSmartCardReader()
        {
            HelperClass.Instance.SetTraceFlags();
            Debug.WriteLine("SetSmartCardReader in: " + (CurrentSReader ?? "null"));
            if (!String.IsNullOrEmpty(CurrentSReader))
            {
                // The saved reader is kept when it still appears in the factory's list, matched by
                // exact string equality.
                foreach (var reader in myFactory.ListSmartCardReaders)
                {
                    if (reader.Equals(CurrentSReader))
                    {
                        myCard = myFactory.GetSharedSmartCard(CurrentSReader);
                        Debug.WriteLine("SetSmartCardReader found Reader: " + (CurrentSReader ?? "null"));
                        return;
                    }
                }

                // If the saved reader is gone, this falls back to the first listed reader, or to no
                // reader and no card when none is left.
                CurrentSReader = myFactory.ListSmartCardReaders.FirstOrDefault();
                myCard = CurrentSReader == null ? null : myFactory.GetSharedSmartCard(CurrentSReader);
                Debug.WriteLine("SetSmartCardReader set Reader: " + (CurrentSReader ?? "null"));
            }
            else
            {
                // No reader chosen: any card, as at the start (null once the card is gone).
                myCard = myFactory.GetSharedCard();
            }
        }
    }
}
