using CommunityToolkit.Maui;
using libSmartCard.Utility;
using libSmartCard.Version;
using CardManager.Classes;
using CardManager.Classes.Auth;
using CardManager.CustomControls;
using CardManager.ViewModels;
using CardManager.Templates.BaseCSP;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for the cryptographic provider screen. Every property setter raises
    /// PropertyChanged under its own name, so bound views refresh on each assignment.
    /// </summary>
    public class BaseCSPViewModel : INotifyPropertyChanged
    {
        #region MEMBERS
        //GLOBAL
        public Classes.Global GlobalIni;

        private List<SubmenuItem> submenu;
        private SubmenuItem selectedSubmenu;
        private byte pinID;
        private ContainerInfo[] myContainer;
        private BaseCSPConfig cSPConfig;
        private BaseCSPMapFile mapFile;
        private bool mapFileExtendedView;
        #endregion MEMBERS

        /// <summary>
        /// Assigning a new list raises a change. Adding to or removing from the existing list does
        /// not, because List&lt;T&gt; sends no collection notifications.
        /// </summary>
        public List<SubmenuItem> Submenu
        {
            set { submenu = value; OnPropertyChanged(); }
        }

        public SubmenuItem SelectedSubmenu
        {
            set { selectedSubmenu = value; OnPropertyChanged(); }
        }

        public byte PinID
        {
            set { pinID = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Replacing the array raises a change, but writing to one of its elements does not.
        /// </summary>
        public ContainerInfo[] MyContainer
        {
            set { myContainer = value; OnPropertyChanged(); }
        }

        public BaseCSPConfig CSPConfig
        {
            set { cSPConfig = value; OnPropertyChanged(); }
        }

        public BaseCSPMapFile MapFile
        {
            set { mapFile = value; OnPropertyChanged(); }
        }

        public bool MapFileExtendedView
        {
            set { mapFileExtendedView = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Plain item with no change notification. A view only sees new values when a different
        /// item is assigned.
        /// </summary>
        public class SubmenuItem
        {
            private string id, name;
            public string Id
            {
                set => id = value;
            }
            public string Name
            {
                set => name = value;
            }
        }

        /// <summary>
        /// Row for one key container. The class has a PropertyChanged event, but none of its
        /// setters raise it. Values set after binding therefore stay unseen until the row is
        /// rebound.
        /// </summary>
        public class ContainerData : INotifyPropertyChanged
        {
            private string certCheck, keyCheck, validCheck, defaultCheck;
            private string id, usage, application, keyId, algoId, certFile, guid;
            private int size;
            private string keyType;

            private int tsecid;
            private ContainerInfo containerInfo;

            public string CertCheckIcon
            {
                set => certCheck = value;
            }
            public string KeyCheckIcon
            {
                set => keyCheck = value;
            }
            public string ValidCheckIcon
            {
                set => validCheck = value;
            }

            /// <summary>
            /// This setter stores the value only and raises no change, like the other setters of
            /// the row.
            /// </summary>
            public string DefaultCheckIcon
            {
                set
                {
                    defaultCheck = value;
                }
            }

            public string Id
            {
                set => id = value;
            }

            public string Usage
            {
                set => usage = value;
            }

            public string Application
            {
                set => application = value;
            }

            public string KeyId
            {
                set => keyId = value;
            }

            public string AlgoId
            {
                set => algoId = value;
            }

            public int Size
            {
                set => size = value;
            }

            public string KeyType
            {
                set => keyType = value;
            }

            public string CertFile
            {
                set => certFile = value;
            }

            public string GUID
            {
                set => guid = value;
            }

            public int TSECId
            {
                set => tsecid = value;
            }

            /// <summary>
            /// RowColor writes to specialColor, the only field here whose name differs from its
            /// property.
            /// </summary>
            public Microsoft.Maui.Graphics.Color RowColor
            {
                set => specialColor = value;
            }
            private Microsoft.Maui.Graphics.Color specialColor;
            /// <summary>
            /// These flags are set only through their IsEnabled properties below and raise no
            /// change.
            /// </summary>
            bool isEnabledCreateContainer;
            bool isEnabledMarkDefault;
            bool isEnabledDeleteContainer;
            bool isEnabledViewCertificate;
            bool isEnabledPrivateStorage;
            bool isEnabledMachineStorage;
            bool isEnabledRenewCertificate;

            public ContainerInfo ContainerInfo
            {
                set => containerInfo = value;
            }

            public bool IsEnabledCreateContainer
            {
                set => isEnabledCreateContainer = value;
            }

            public bool IsEnabledMarkDefault
            {
                set => isEnabledMarkDefault = value;
            }

            public bool IsEnabledDeleteContainer
            {
                set => isEnabledDeleteContainer = value;
            }

            public bool IsEnabledViewCertificate
            {
                set => isEnabledViewCertificate = value;
            }

            public bool IsEnabledPrivateStorage
            {
                set => isEnabledPrivateStorage = value;
            }

            public bool IsEnabledMachineStorage
            {
                set => isEnabledMachineStorage = value;
            }

            public bool IsEnabledRenewCertificate
            {
                set => isEnabledRenewCertificate = value;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The body is empty, so calling this changes nothing on the view model.
        /// </summary>
        public void RefreshData()
        {
        }

        //INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
