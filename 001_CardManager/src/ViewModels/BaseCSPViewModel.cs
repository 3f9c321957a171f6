/*
 * Holds the bindable state of a page about a card's key containers: a submenu and its selection, a
 * PIN ID, the ContainerInfo array, a config and a map file, and an extended-view switch. Every
 * setter of the outer class stores its field and then raises PropertyChanged, so a bound view
 * re-reads that one property. The nested ContainerData turns one ContainerInfo into a display row.
 * Its constructor derives text marks, hexadecimal IDs, a usage label, a row colour and the enable
 * flags of the row's actions from the slot's GUID, certificate and default state.
 */
using libSmartCard.Utility;
using CardManager.Classes;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// The field is assigned before OnPropertyChanged in each setter, so handlers reading the
    /// property already get the new value; CallerMemberName supplies the property's own name as the
    /// event argument.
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

        public List<SubmenuItem> Submenu
        {
            get => submenu;
            set { submenu = value; OnPropertyChanged(); }
        }

        public SubmenuItem SelectedSubmenu
        {
            get => selectedSubmenu;
            set { selectedSubmenu = value; OnPropertyChanged(); }
        }

        public byte PinID
        {
            get => pinID;
            set { pinID = value; OnPropertyChanged(); }
        }

        public ContainerInfo[] MyContainer
        {
            get => myContainer;
            set { myContainer = value; OnPropertyChanged(); }
        }

        public BaseCSPConfig CSPConfig
        {
            get => cSPConfig;
            set { cSPConfig = value; OnPropertyChanged(); }
        }

        public BaseCSPMapFile MapFile
        {
            get => mapFile;
            set { mapFile = value; OnPropertyChanged(); }
        }

        public bool MapFileExtendedView
        {
            get => mapFileExtendedView;
            set { mapFileExtendedView = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// A plain Id/Name pair with no change notification: changing Id or Name on an existing
        /// item raises no event.
        /// </summary>
        public class SubmenuItem
        {
            private string id, name;
            public string Id
            {
                get => id;
                set => id = value;
            }
            public string Name
            {
                get => name;
                set => name = value;
            }
        }

        /// <summary>
        /// One row per container slot; its setters only store the value and raise no
        /// PropertyChanged, so values set after construction are not announced to a bound view.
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
                get => certCheck;
                set => certCheck = value;
            }
            public string KeyCheckIcon
            {
                get => keyCheck;
                set => keyCheck = value;
            }
            public string ValidCheckIcon
            {
                get => validCheck;
                set => validCheck = value;
            }

            public string DefaultCheckIcon
            {
                get => defaultCheck;
                set
                {
                    defaultCheck = value;
                }
            }

            public string Id
            {
                get => id;
                set => id = value;
            }

            public string Usage
            {
                get => usage;
                set => usage = value;
            }

            public string Application
            {
                get => application;
                set => application = value;
            }

            public string KeyId
            {
                get => keyId;
                set => keyId = value;
            }

            public string AlgoId
            {
                get => algoId;
                set => algoId = value;
            }

            public int Size
            {
                get => size;
                set => size = value;
            }

            public string KeyType
            {
                get => keyType;
                set => keyType = value;
            }

            public string CertFile
            {
                get => certFile;
                set => certFile = value;
            }

            public string GUID
            {
                get => guid;
                set => guid = value;
            }

            public int TSECId
            {
                get => tsecid;
                set => tsecid = value;
            }

            /// <summary>
            /// Backed by specialColor, declared below; the constructor sets it to LightGreen for
            /// the default slot and White for all others.
            /// </summary>
            public Microsoft.Maui.Graphics.Color RowColor
            {
                get => specialColor;
                set => specialColor = value;
            }
            private Microsoft.Maui.Graphics.Color specialColor;
            bool isEnabledCreateContainer;
            bool isEnabledMarkDefault;
            bool isEnabledDeleteContainer;
            bool isEnabledViewCertificate;
            bool isEnabledPrivateStorage;
            bool isEnabledMachineStorage;
            bool isEnabledRenewCertificate;

            public ContainerInfo ContainerInfo
            {
                get => containerInfo;
                set => containerInfo = value;
            }

            public bool IsEnabledCreateContainer
            {
                get => isEnabledCreateContainer;
                set => isEnabledCreateContainer = value;
            }

            public bool IsEnabledMarkDefault
            {
                get => isEnabledMarkDefault;
                set => isEnabledMarkDefault = value;
            }

            public bool IsEnabledDeleteContainer
            {
                get => isEnabledDeleteContainer;
                set => isEnabledDeleteContainer = value;
            }

            public bool IsEnabledViewCertificate
            {
                get => isEnabledViewCertificate;
                set => isEnabledViewCertificate = value;
            }

            public bool IsEnabledPrivateStorage
            {
                get => isEnabledPrivateStorage;
                set => isEnabledPrivateStorage = value;
            }

            public bool IsEnabledMachineStorage
            {
                get => isEnabledMachineStorage;
                set => isEnabledMachineStorage = value;
            }

            public bool IsEnabledRenewCertificate
            {
                get => isEnabledRenewCertificate;
                set => isEnabledRenewCertificate = value;
            }

            /// <summary>
            /// Leaves every field at its default: null strings, zero numbers, false flags and a
            /// default Color.
            /// </summary>
            public ContainerData() { }

            /// <summary>The row of one map file slot: its state as marks, its key and certificate, the actions it allows.</summary>
            public ContainerData(libSmartCard.SmartCard card, ContainerInfo info)
            {
                // used drives the Key/Valid marks and most action flags; it is false only when
                // info.Guid equals "" exactly, so a null Guid counts as used.
                bool used = info.Guid != "";
                (ContainerInfo, Id, GUID, Application, CertFile, TSECId, Size) = (info, info.Index.ToString(), info.Guid, info.Application, info.CertFile, info.SecretId, info.KeySize);
                (KeyId, AlgoId, KeyType) = (info.SecretId.ToString("X2"), info.AlgoId.ToString("X2"), info.KeyType == 1 ? "RSA" : info.KeyType == 2 ? "EC" : "");
                // Key exchange is tested first, so a slot with both sizes nonzero is labelled "Key
                // exchange"; with both zero the label is "".
                Usage = info.KeyExchangeKeySize != 0 ? "Key exchange" : info.SignatureKeySize != 0 ? "Signature" : "";
                (KeyCheckIcon, ValidCheckIcon, CertCheckIcon, DefaultCheckIcon) = (used ? "Key" : "", used ? "Valid" : "Free", info.HasCertificate ? "Cert" : "", info.IsDefault ? "Default" : "");
                RowColor = info.IsDefault ? Microsoft.Maui.Graphics.Colors.LightGreen : Microsoft.Maui.Graphics.Colors.White;
                (IsEnabledCreateContainer, IsEnabledMarkDefault, IsEnabledDeleteContainer) = (!used && info.SecretId != 0, used && !info.IsDefault, used);
                // The chained assignment gives all four certificate-related actions the same
                // value, HasCertificate, independent of whether the slot is used.
                IsEnabledViewCertificate = IsEnabledPrivateStorage = IsEnabledMachineStorage = IsEnabledRenewCertificate = info.HasCertificate;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void RefreshData()
        {
        }

        //INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising a no-op while nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
