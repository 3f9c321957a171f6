using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views.Popups;
using libSmartCard;
using libSmartCard.Utility;


namespace CardManager.Views
{
    public partial class BaseCSP : BasePage
    {
        public BaseCSPViewModel Model { get; set; }

        // set while the pickers are filled from the settings, so their change handlers write nothing
        private bool bIsLoading;
        private SmartCard Card => _global?.MyCard;


        /// <summary>
        /// Konstructor
        /// </summary>

#pragma warning disable 8618
        public BaseCSP(IFileSaver fileSaver) : base(fileSaver)
        {
            InitializeComponent();
            Init();
        }
#pragma warning restore 8618


        /// <summary>
        /// Init
        /// </summary>

        protected override void Init()
        {
            BindingContext = Model = new BaseCSPViewModel
            {
                Submenu = new() { new() { Id = "1", Name = "CSP config" }, new() { Id = "2", Name = "Map file" } }
            };
            PickerCacheMode.ItemsSource = Enum.GetNames<CacheMode>();
            PickerPinCacheType.ItemsSource = Enum.GetNames<PinCacheMode>();
        }


        /// <summary>
        /// Load
        /// </summary>

        protected override void Load()
        {
            Model.GlobalIni = _global;
            // The driver settings; with no driver installed the config says so in the notification.
            Model.CSPConfig = Card == null ? null : new BaseCSPConfig(NotificationView, Card, _global.MyVersion);
            ShowSettings();
            LoadMapFile();
        }


        /// <summary>
        /// AfterLoad
        /// </summary>

        protected override void AfterLoad() { }

        /// <summary>
        /// Raised by the single-selection submenu. The selection decides which settings section
        /// fills ContentStackLayout.
        /// </summary>
        private void Submenu_Changed(object sender, SelectionChangedEventArgs e)
        {
            Model.SelectedSubmenu = e.CurrentSelection.FirstOrDefault() as BaseCSPViewModel.SubmenuItem;
            if (Model.SelectedSubmenu?.Id == "1") ShowCSPConfig();
            else if (Model.SelectedSubmenu?.Id == "2") ShowMapFile();
        }
        private void ShowCSPConfig()
        {
            (ConfigStackLayout.IsVisible, MapStackLayout.IsVisible) = (true, false);
            ShowSettings();
        }
        private void ButtonPinPad_Clicked(object sender, EventArgs e) => ChangeSetting(c => c.SetPinPad(!c.RegPinPad));
        private void ButtonLogging_Clicked(object sender, EventArgs e) => ChangeSetting(c => c.SetLogLevel(!c.RegLogLevel));

        /// <summary>
        /// Cache mode and PIN cache type each have their own handler, so changing one picker leaves
        /// the other setting untouched.
        /// </summary>
        private void PickerCacheMode_Changed(object sender, EventArgs e)
        {
            if (!bIsLoading) ChangeSetting(c => c.SetCacheMode(PickerCacheMode.SelectedIndex));
        }
        private void PickerPinCacheType_Changed(object sender, EventArgs e)
        {
            if (!bIsLoading) ChangeSetting(c => c.SetPinCacheMode(PickerPinCacheType.SelectedIndex));
        }

        /// <summary>Resets the chosen areas of the card's CSP application (ResetMscpPopup), then reads the map file again.</summary>
        private async void ButtonReset_Clicked(object sender, EventArgs e)
        {
            if (Card == null) return;
            await this.ShowPopupAsync(new ResetMscpPopup(Card) { DeleteableCSPFiles = Model.MyContainer.Where(c => c.Guid != "").Select(c => c.Guid).ToArray() });
            LoadMapFile();
        }
        private void ButtonProtocol_Clicked(object sender, EventArgs e) { }

        /// <summary>Writes a driver setting, then shows the settings read again.</summary>
        private void ChangeSetting(Action<BaseCSPConfig> set)
        {
            BaseCSPConfig config = Model.CSPConfig;
            if (config == null) return;
            set(config);
            config.Refresh();
            Model.CSPConfig = null; // the list of values is the same object: rebinding shows its new rows
            Model.CSPConfig = config;
            ShowSettings();
        }

        private void ShowSettings()
        {
            bIsLoading = true;
            // TCOS 3.0 and masked cards have no PIN pad setting (BaseCSPConfig shows no row for it)
            ButtonPinPad.IsVisible = Card != null && Card.TCOSVersionNumber != TCOSVersionNumber.TCOS_3_0 && Card.TCOSVersionNumber != TCOSVersionNumber.Masked;
            // the TCOS 3 names of the cache modes add 120 or 128 to the mode (TCosCacheMode)
            PickerCacheMode.SelectedIndex = Model.CSPConfig == null ? -1 : Model.CSPConfig.RegCacheMode & 0x07;
            PickerPinCacheType.SelectedIndex = Model.CSPConfig == null ? -1 : Model.CSPConfig.RegPinCacheMode;
            bIsLoading = false;
        }

        private void ShowMapFile()
        {
            (ConfigStackLayout.IsVisible, MapStackLayout.IsVisible) = (false, true);
            LoadMapFile();
        }

        /// <summary>Reads the containers of the card's map file into the list.</summary>
        private void LoadMapFile()
        {
            Model.MyContainer = Card?.GetContainerInfo() ?? Array.Empty<ContainerInfo>();
            var mapFile = new BaseCSPMapFile(Card, _global?.MyVersion, Model.MyContainer);
            mapFile.LoadData();
            Model.MapFile = mapFile;
        }
        /// <summary>
        /// Attaches the map file actions to the given button. Container create, default and delete
        /// are handled by their own click handlers.
        /// </summary>
        private void AddContextMenuMapFile(Button button) { }
        private void MenuButtonMapFile_Clicked(object sender, EventArgs e) => LoadMapFile();
        private void MapFileExtendedView_Toggled(object sender, ToggledEventArgs e) => Model.MapFileExtendedView = e.Value;

        private static ContainerInfo Row(object sender) => ((BaseCSPViewModel.ContainerData)((BindableObject)sender).BindingContext).ContainerInfo;

        /// <summary>Generates the key pair of a free slot (after its PIN, if it has one) and enters it in the map file with a new GUID.</summary>
        private async void CreateContainer_Clicked(object sender, EventArgs e)
        {
            ContainerInfo info = Row(sender);
            if (info.PinId != 0 && !await VerifyPin(info)) return;
            CardAction(Card.CreateContainer(info, "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"));
        }
        private void MarkDefault_Clicked(object sender, EventArgs e) => CardAction(Card.SetDefaultContainer(Row(sender)));
        private void DeleteContainer_Clicked(object sender, EventArgs e)
        {
            ContainerInfo info = Row(sender);
            if (HelperClass.CheckAssociatedKeyReferenceRemoved(Model.MyContainer, info.Index))
                CardAction(HelperClass.DeleteContainer(Card, info));
            else
                NotificationView.DisplayNotification(Properties.Strings.str_CannotDeleteContainer + ": " + Properties.Strings.str_TheSpecifiedKeyReferenced, NotificationType.Fail);
        }

        /// <summary>Reads the map file again after a change on the card; a failed change is shown in the notification.</summary>
        private void CardAction(CardResponse r)
        {
            if (!r.Success) NotificationView.DisplayNotification("The card answered " + r.SW.ToString("X4"), NotificationType.Fail);
            LoadMapFile();
        }

        private X509Certificate2 Certificate(object sender) => X509CertificateLoader.LoadCertificate(Card.ReadContainerCertificate(Row(sender)));

        /// <summary>Shows the container's certificate: in the extended view with its check state (CertCheckPopup), else in CertPopup.</summary>
        private async void ShowCert_Clicked(object sender, EventArgs e)
        {
            X509Certificate2 cert = Certificate(sender);
            await this.ShowPopupAsync(Model.MapFileExtendedView ? new CertCheckPopup(cert, Global.AppGlobalSettings.OnlineCertCheck) : new CertPopup(new CertInfo(cert)));
        }
        /// <summary>
        /// Personal and machine store actions are kept separate, so a certificate goes only to the
        /// store whose button was clicked.
        /// </summary>
        private void PrivateStore_Clicked(object sender, EventArgs e) => AddToStore(Certificate(sender), StoreLocation.CurrentUser);
        private void MachineStore_Clicked(object sender, EventArgs e) => AddToStore(Certificate(sender), StoreLocation.LocalMachine);

        private void AddToStore(X509Certificate2 cert, StoreLocation location)
        {
            try
            {
                using var store = new X509Store(StoreName.My, location);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                NotificationView.DisplayNotification(cert.Subject + " is in the store " + location + @"\My.", NotificationType.Success);
            }
            catch (Exception ex) // e.g. the machine store is read-only for this user or on this system
            {
                NotificationView.DisplayNotification(ex.Message, NotificationType.Fail);
            }
        }

        /// <summary>
        /// The renewal request of the container's certificate: a certificate request (PKCS#10, PEM) for the container's
        /// key with the certificate's subject, signed on the card after its PIN (PasswordEnterPopup), saved as
        /// &lt;GUID&gt;.csr through the file saver.
        /// </summary>
        private async void RenewCert_Clicked(object sender, EventArgs e)
        {
            ContainerInfo info = Row(sender);
            X509Certificate2 cert = Certificate(sender);
            if (!await VerifyPin(info)) return;
            var request = new System.Security.Cryptography.X509Certificates.CertificateRequest(cert.SubjectName, cert.PublicKey, System.Security.Cryptography.HashAlgorithmName.SHA256);
            string pem = request.CreateSigningRequestPem(new CardSignatureGenerator(Card, info, cert.PublicKey));
            var saved = await _fileSaver.SaveAsync(info.Guid.Trim('{', '}') + ".csr", new MemoryStream(System.Text.Encoding.ASCII.GetBytes(pem)), CancellationToken.None);
            NotificationView.DisplayNotification(saved.IsSuccessful ? "Renewal request saved: " + saved.FilePath : saved.Exception.Message,
                saved.IsSuccessful ? NotificationType.Success : NotificationType.Fail);
        }

        /// <summary>Asks for the container's PIN (PasswordEnterPopup) and verifies it; false on cancel or when the card refuses it (shown).</summary>
        private async Task<bool> VerifyPin(ContainerInfo info)
        {
            if (await this.ShowPopupAsync(new PasswordEnterPopup("")) is not string pin) return false;
            CardResponse r = Card.VerifyContainerPin(info, pin);
            if (!r.Success)
                NotificationView.DisplayNotification("PIN: the card answered " + r.SW.ToString("X4"), NotificationType.Fail);
            return r.Success;
        }

        /// <summary>Signs with the container's RSA key on the card (SHA-256, PKCS#1 v1.5: the card pads the DigestInfo).</summary>
        private class CardSignatureGenerator(SmartCard card, ContainerInfo info, PublicKey key) : X509SignatureGenerator
        {
            protected override PublicKey BuildPublicKey() => key;

            public override byte[] GetSignatureAlgorithmIdentifier(System.Security.Cryptography.HashAlgorithmName hashAlgorithm) =>
                libPCSC.HelperClass.HexStringToByte("300D06092A864886F70D01010B0500"); // sha256WithRSAEncryption

            public override byte[] SignData(byte[] data, System.Security.Cryptography.HashAlgorithmName hashAlgorithm) =>
                card.SignWithContainerKey(info, libPCSC.HelperClass.HexStringToByte("3031300D060960864801650304020105000420")
                    .Concat(System.Security.Cryptography.SHA256.HashData(data)).ToArray());
        }


        /// <summary>
        /// Events
        /// </summary>


        /// <summary>
        /// OnAppearing
        /// </summary>
#pragma warning disable 1998

        protected override async void OnAppearing()
        {
            base.OnAppearing();

        }
#pragma warning restore 1998

        /// <summary>
        /// OnDisappearing
        /// </summary>

#pragma warning disable 1998
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

        }
#pragma warning restore 1998

        /// <summary>
        /// OnPageSizeChanged
        /// </summary>

        private void OnPageSizeChanged(object sender, EventArgs e)
        {
        }
    }
}
