/*
 * Shows the PKCS#15 application of the card in the chosen reader in five sections: install, keys,
 * certificates, PINs and token info. Load takes the card's first PKCS#15 application, selects it
 * and clears the view model, and AfterLoad then reads every section that is still unread. After
 * that, the submenu selection shows one section at a time. Each Show method sets the shared
 * heading, labels and buttons and reads the card at once. The keys, certificates and PINs sections
 * then queue the building of their tiles on the dispatcher, into the one CollectionViewResults,
 * with item sizes from the same width formula used on resize.
 */
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Views;
using libSmartCard;
using System.Collections.ObjectModel;
using LanguageResource = CardManager.Resources.Localization.LocalizedResources;

namespace CardManager.Views;

public partial class PKCS15 : BasePage
{
	/// <summary>
	/// Write-only, so every handler gets the model back by casting BindingContext; each cast
	/// assumes this setter ran in the constructor.
	/// </summary>
	public PKCS15ViewModel Model
	{
		set => BindingContext = value;
	}

	/// <summary>
	/// InitializeComponent must come first, because BindText and the size handler use the named
	/// controls it creates.
	/// </summary>
	public PKCS15()
	{
		InitializeComponent();
        BindText();
        DetailTitle = LanguageResource.PKCS15Page_Title;
        SizeChanged += OnPageSizeChanged;
        Model = new PKCS15ViewModel();
    }

    protected override void Init()
    {
    }

    /// <summary>Set once the help on a card without application has been shown since the page last appeared.</summary>
    private bool helpShown;

    /// <summary>The card in the chosen reader (null without one).</summary>
    private libSmartCard.SmartCard Card => _global?.MyCard;

    /// <summary>WPF names of the page's size.</summary>
    private double ActualWidth => Width;
    private double ActualHeight => Height;

    /// <summary>
    /// The other version's popups, shown over the shell's current page: a message (title and text) in TextPopup, a question
    /// with Yes, No and Cancel (Cancel gives null).
    /// </summary>
    private static class PopupHandling
    {
        /// <summary>
        /// Title and Label are the two texts each popup shows.
        /// </summary>
        public class Options { public bool IsCancelable; public string Title, Label; }

        /// <summary>
        /// The popup is not awaited: the caller goes on at once while the message stays open.
        /// </summary>
        public static void ShowMessage(Options options) => Shell.Current.CurrentPage.ShowPopupAsync(new TextPopup(options.Title, options.Label));

        /// <summary>
        /// Because this is async void, the caller returns before any answer; the callback runs only
        /// after the popup has closed, with true, false or null.
        /// </summary>
        public static async void ShowYesNoCancel(Options options, Action<bool?, EventArgs> callback)
        {
            var popup = new Popup();
            var buttons = new HorizontalStackLayout();
            // Each button closes the popup with its own value, so the popup's result tells which
            // one was pressed.
            foreach (var (text, value) in new[] { ("Yes", (bool?)true), ("No", false), ("Cancel", null) })
            {
                var button = new Button { Text = text };
                // The foreach variable is new for each pass, so each lambda closes with its own
                // button's value.
                button.Clicked += (s, e) => popup.Close(value);
                buttons.Add(button);
            }
            popup.Content = new VerticalStackLayout { new Label { Text = options.Title }, new Label { Text = options.Label }, buttons };
            // A popup dismissed without a button gives a result that is not a bool, and the
            // as-cast turns it into null, the same as Cancel.
            callback(await Shell.Current.CurrentPage.ShowPopupAsync(popup) as bool?, null);
        }
    }

    /// <summary>
    /// Runs for a newly given card: it picks the application and marks every section as unread.
    /// </summary>
    protected override void Load()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        // Without a card, or with a card that has no PKCS#15 application, App stays null, and
        // AfterLoad then leaves Id null so only the install section shows.
        model.App = Card?.getPKCS15AppInCardApps().FirstOrDefault();
        if (model.App != null)
        {
            // The application is selected before any section is read, so the later Key,
            // Certificate, PIN and token-info reads are answered by this application.
            Card.SelectApplicationbyAppID(model.App.AID);
        }
        model.Label = "";
        model.Id = null;
        // Setting Keys, Certs, Pins and TokenId to null is what marks a section unread:
        // Submenu_Changed reads only the sections that are null when no item is selected.
        model.Keys = null;
        model.Certs = null;
        model.Pins = null;
        model.TokenId = null;
        model.Label = "";
        model.Manufacturer = "";
        model.Flags = "";
        model.SerialNumber = "";
        // Not awaited; the scroll happens while the rest of the load goes on.
        ContentScrollView.ScrollToAsync(0, 0, false);
    }

    protected override void AfterLoad()
    {
        // The application's id, and no submenu item selected: Submenu_Changed reads every section of the new card (or
        // shows the install section when the card has no application).
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        model.Id = model.App?.AID;
        // The handler is detached while the selection is cleared, so clearing it does not run the
        // handler; it is then called once by hand.
        SubmenuCollectionView.SelectionChanged -= Submenu_Changed;
        SubmenuCollectionView.SelectedItem = null;
        SubmenuCollectionView.SelectionChanged += Submenu_Changed;
        Submenu_Changed(null, null);
    }

    /// <summary>
    /// The branches are tried in order. A null Id means no application, so it shows install. An
    /// empty Id does nothing. With no selection, all unread sections are read. Otherwise the
    /// selected index picks one section.
    /// </summary>
    private void Submenu_Changed(object sender, SelectionChangedEventArgs e)
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        // Whenever the selected Submenu changes, user inputs or data shown from the card is no longer valid.
        if (model.Id == null)
        {
            ShowPKCS15Install();
            // The help popup shows at most once each time the page appears, because OnAppearing
            // resets helpShown; without a card it is not shown at all.
            if (model.App == null && Card != null && !helpShown)
            {
                helpShown = true;
                // No CaptureWallet, Enum2Go or other PKCS15 application exists
                PopupHandling.ShowMessage(new()
                {
                    IsCancelable = true,
                    Title = LanguageResource.PKCS15Page_Help_Title,
                    Label = LanguageResource.Help_Uninitialized,
                });
            }
        }
        else if (model.Id == "")
        {
            // Do nothing when an empty Submenu is selected after this
        }
        else if (SubmenuCollectionView.SelectedItem == null)
        {
            // The four reads run in this order. Each one overwrites the heading and buttons, so
            // the token info section, read last and synchronously, sets the controls last; the
            // queued tile builds of the keys and certificates sections still run afterwards.
            if (model.Keys == null)
            {
                ShowPKCS15Keys();
            }
            if (model.Certs == null)
            {
                ShowPKCS15Certificates();
            }
            if (model.Pins == null)
            {
                ShowPKCS15Pins();
            }
            if (model.TokenId == null)
            {
                ShowPKCS15TokenInfo();
            }
        }
        else if (SubmenuCollectionView.SelectedIndex == 0)
        {
            ShowPKCS15Install();
        }
        else if (SubmenuCollectionView.SelectedIndex == 1)
        {
            ShowPKCS15Keys();
        }
        else if (SubmenuCollectionView.SelectedIndex == 2)
        {
            ShowPKCS15Certificates();
        }
        else if (SubmenuCollectionView.SelectedIndex == 3)
        {
            ShowPKCS15Pins();
        }
        else if (SubmenuCollectionView.SelectedIndex == 4)
        {
            ShowPKCS15TokenInfo();
        }
    }

    /// <summary>
    /// The install button is offered only when a card is present and it has no PKCS#15 application
    /// yet.
    /// </summary>
    private void ShowPKCS15Install()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Install;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_Install_Button;
        ButtonRefresh.IsVisible = false;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.Text = LanguageResource.PKCS15Page_Install_Label;
        // With an application already present, the description says so in place of the install
        // text.
        if (model.App != null) LabelKeyDescription.Text = LanguageResource.PKCS15Page_Install_Present;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = false;
        CollectionViewResults.IsVisible = false;
        ButtonCreate.IsVisible = model.App == null && Card != null;
    }

    private void ButtonCreate_Clicked(object sender, EventArgs e)
    {
        // The card is written only from the callback, after the user has answered the
        // confirmation.
        PopupHandling.ShowYesNoCancel(new()
        {
            IsCancelable = true,
            Title = LanguageResource.PKCS15Page_Confirmation_Title,
            Label = LanguageResource.PKCS15Page_Install_ConfirmDelete,
        }, CallCapturePkcsInitialize);
    }

    /// <summary>After the confirmation: creates the application and shows its sections, or the card's error.</summary>
    private void CallCapturePkcsInitialize(bool? confirmed, EventArgs e)
    {
        // Only Yes (true) goes on: No gives false and Cancel or dismissal gives null. The card is
        // checked again here because it can be removed while the popup is open.
        if (confirmed != true || Card == null) return;
        CardResponse response = Card.CreatePkcs15Application(libSmartCard.SmartCard.SPARKAID, "PKCS#15");
        // On success the page's Global is assigned again through GlobalIni. On failure the status
        // word shows as four hex digits, so 0x6A82 becomes "6A82".
        if (response.Success) GlobalIni = _global;
        else PopupHandling.ShowMessage(new()
        {
            IsCancelable = true,
            Title = LanguageResource.PKCS15Page_Help_Title,
            Label = "The application could not be created (SW " + response.SW.ToString("X4") + ").",
        });
    }

    /// <summary>
    /// Reads the keys of the selected application at once and queues the building of their tiles.
    /// </summary>
    private void ShowPKCS15Keys()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Key;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_CreateCsr_Button;
        ButtonRefresh.IsVisible = true;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = true;
        CollectionViewResults.IsVisible = true;
        // Without a card the list is empty instead of null, so the tile loop and the Count check
        // below still work, and the section counts as read.
        model.Keys = Card?.GetPkcs15Keys(model.App) ?? new();
        Dispatcher.Dispatch(delegate {
            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
            ObservableCollection<KeyTile> keyTiles = new();
            // The create button shows only while there is no application id; once the application
            // exists it is hidden here.
            if (model.Id == null)
            {
                ButtonCreate.IsVisible = true;
            }
            else
            {
                ButtonCreate.IsVisible = false;
            }
            // Worked example: a width of 900 gives (900 - 80 - 20) / 4 = 200 per item, and 200 /
            // 18.75 ≈ 10.7, so the height is the minimum 40. The height rises above 40 only when
            // the item width passes 750, which means a page wider than 3100.
            double itemWidth = ActualWidth;
            // 80 is left and right padding of page.
            itemWidth -= 80;
            // 20 is separation between entries
            itemWidth -= 20;
            // 4 is number of elements fully displayed without clipping
            itemWidth /= 4;
            // 18.75 is the smallest factor encountered
            // 40 is minimum height
            double itemHeight = Math.Max(itemWidth / 18.75, 40);
            // Landscape puts 4 tiles in a row and portrait 2, with the same item width in both.
            if (ActualWidth > ActualHeight)
            {
                // Landscape views
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            else
            {
                // Portrait
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            foreach (PKCS15Object element in model.Keys)
            {
                PKCS15Key key = element as PKCS15Key;
                ButtonTileModel buttonTileModel = new()
                {
                    Buttons = 0,
                    Description = LanguageResource.PKCS15Page_KeyTile_KeyDescription + " ",
                    TargetType = typeof(ButtonPageCertificateModel),
                    Values = new(),
                };
                ButtonPageCertificateModel buttonModel = new()
                {
                    CertName = "EE KEY",
                    CertSubject = LanguageResource.PKCS15Page_KeyTile_CertSubject + " " + key.SubjectDN,
                    KeyType = key.KeyType,
                    TokenKey = key
                };
                // The tile's callback is empty, so the tile's own button model is not changed
                // afterwards.
                KeyTile keyTile = new(ref buttonTileModel, key.Label ?? "", null, 15, delegate (ref ButtonTileModel model)
                {
                });
                keyTile.ButtonPageModel = buttonModel;
                keyTile.TileValue = key.SubjectDN;
                // The description shows the key id as hex, "RSA" for key type 0 and "EC" for any
                // other type, then the size and usage, e.g. "ID 01, RSA 2048 bits, usage: …".
                keyTile.TileDescription = "ID " + libPCSC.HelperClass.HexValuesToHexString(key.ID) + ", " + (key.KeyType == 0 ? "RSA" : "EC") + " " + key.Size + " bits, usage: " + key.Usage;
                keyTiles.Add(keyTile);
            }
            // An application with no keys gets the hint on how to create one, in place of the
            // empty grid.
            if (model.Keys.Count == 0 && model.Id != null)
            {
                LabelKeyDescription.Text = LanguageResource.PKCS15Page_Info_KeyCreate;
            }

            // Tiles are shown only when the whole list is built, because this collection is a new
            // one each time.
            CollectionViewResults.ItemsSource = keyTiles;
        });
    }

    /// <summary>
    /// Builds one tile per certificate. A certificate whose label matches a key's label joins that
    /// key's tile as "EE CERT"; any other certificate gets an "OTHER" tile with key type -1.
    /// </summary>
    private void ShowPKCS15Certificates()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Cert;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_ReenrollCertificate_Button;
        ButtonRefresh.IsVisible = true;
        ButtonDelete.IsVisible = true;
        LabelKeyDescription.Text = LanguageResource.PKCS15Page_Information_ConnectedCard;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = true;
        CollectionViewResults.IsVisible = true;
        model.Certs = Card?.GetPkcs15Certificates(model.App) ?? new();
        // The collection given to ItemsSource at the end of this delegate is an
        // ObservableCollection. Tiles added by the nested queued delegates, which run later, still
        // appear through its change notifications.
        Dispatcher.Dispatch(delegate {
            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
            ObservableCollection<KeyTile> keyTiles = new();
            if (model.Id == null)
            {
                ButtonCreate.IsVisible = true;
            }
            else
            {
                ButtonCreate.IsVisible = false;
            }
            // When the keys section has not been read yet, Keys is null, so no key tiles are made
            // and every certificate goes to the loop below.
            if (model.Keys != null)
            {
                model.Keys.ToList().ForEach(delegate (PKCS15Object element)
                {
                    PKCS15Key key = element as PKCS15Key;

                    Dispatcher.Dispatch(delegate {
                        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                        // A key and a certificate are paired only by equal labels, and the first
                        // certificate with that label wins.
                        PKCS15Certificate certificate = model.Certs.ToList().Find((cert) => cert.Label == key.Label) as PKCS15Certificate;
                        if (certificate != null)
                        {
                            // This view starts with no tiles: the key's tile first, which the lines below make its certificate's.
                            ButtonTileModel buttonTileModel = new() { Buttons = 0, Description = LanguageResource.PKCS15Page_CertTile_CertDescription + " ", TargetType = typeof(ButtonPageCertificateModel), Values = new() };
                            keyTiles.Add(new(ref buttonTileModel, key.Label ?? "", null, 15, delegate (ref ButtonTileModel model) { }) { ButtonPageModel = new ButtonPageCertificateModel { TokenKey = key } });
                            // This walk sets the certificate's fields on every tile that carries a
                            // key with this label.
                            keyTiles.ToList().ForEach(delegate (KeyTile tile)
                            {
                                PKCS15Key element = (tile.ButtonPageModel as ButtonPageCertificateModel).TokenKey;
                                if (element.Label == key.Label)
                                {
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertName = "EE CERT";
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertIssuer = LanguageResource.PKCS15Page_CertTile_CertIssuer + " " + certificate.IssuerDN;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertSubject = LanguageResource.PKCS15Page_CertTile_CertSubject + " " + certificate.SubjectDN;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).Validity = "Valid from " + certificate.NotBefore.ToString("d") + " to " + certificate.NotAfter.ToString("d");
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).KeyType = key.KeyType;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).TokenCertificate = certificate;
                                    tile.TileDescription = certificate.SubjectDN;
                                }
                            });
                        }
                    });
                });
            }
            model.Certs.ToList().ForEach(delegate (PKCS15Object element)
            {
                PKCS15Certificate certificate = element as PKCS15Certificate;

                // A certificate is given its own tile only when no key has its label.
                if (model.Keys == null || model.Keys.ToList().Find((key) => key.Label == certificate.Label) == null)
                {
                    Dispatcher.Dispatch(delegate {
                        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                        // Skips a certificate whose label already belongs to a tile's key, so the
                        // same label does not get a second tile.
                        KeyTile element = keyTiles.ToList().Find((tile) => tile.ButtonPageModel != null && (tile.ButtonPageModel as ButtonPageCertificateModel).TokenKey?.Label == certificate.Label);
                        if (element == null)
                        {
                            ButtonTileModel buttonTileModel = new()
                            {
                                Buttons = 0,
                                Description = LanguageResource.PKCS15Page_CertTile_CertDescription + " ",
                                TargetType = typeof(ButtonPageCertificateModel),
                                Values = new(),
                            };
                            ButtonPageCertificateModel buttonModel = new()
                            {
                                CertName = "OTHER",
                                CertIssuer = LanguageResource.PKCS15Page_CertTile_CertIssuer + " " + certificate.IssuerDN,
                                CertSubject = LanguageResource.PKCS15Page_CertTile_CertSubject + " " + certificate.SubjectDN,
                                Validity = "Valid from " + certificate.NotBefore.ToString("d") + " to " + certificate.NotAfter.ToString("d"),
                                KeyType = -1,
                                TokenCertificate = certificate
                            };
                            KeyTile keyTile = new(ref buttonTileModel, certificate.Label ?? "", null, 15, delegate (ref ButtonTileModel model)
                            {
                            });
                            keyTile.ButtonPageModel = buttonModel;
                            keyTile.TileValue = certificate.SubjectDN;
                            keyTiles.Add(keyTile);
                        }
                    });
                }
            });

            double itemWidth = ActualWidth;
            // 80 is left and right padding of page.
            itemWidth -= 80;
            // 20 is separation between entries
            itemWidth -= 20;
            // 4 is number of elements fully displayed without clipping
            itemWidth /= 4;
            // 18.75 is the smallest factor encountered
            // 40 is minimum height
            double itemHeight = Math.Max(itemWidth / 18.75, 40);
            if (ActualWidth > ActualHeight)
            {
                // Landscape views
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            else
            {
                // Portrait
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            // An empty certificate list shows the hint on how to create one.
            if (model.Certs.Count == 0)
            {
                LabelKeyDescription.Text = LanguageResource.PKCS15Page_Info_CertCreate;
            }

            // The selection is cleared so that the delete button cannot act on a tile from the
            // list being replaced.
            CollectionViewResults.SelectedItem = null;
            CollectionViewResults.ItemsSource = keyTiles;
        });
    }

    /// <summary>
    /// Only a tile holding a certificate opens the certificate popup; a key tile without one is
    /// ignored.
    /// </summary>
    private void ShowCert_Clicked(object sender, EventArgs e)
    {
        // The button sits in a certificate tile.
        if (((sender as BindableObject)?.BindingContext as KeyTile)?.ButtonPageModel is ButtonPageCertificateModel { TokenCertificate: not null } m)
            this.ShowPopupAsync(new CertPopup(new CertInfo(m.TokenCertificate.Certificate)));
    }

    /// <summary>
    /// Reads the PINs of the selected application and queues a tile for each, showing the label of
    /// the PIN that unblocks it.
    /// </summary>
    private void ShowPKCS15Pins()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Pin;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_CreatePin_Button;
        ButtonRefresh.IsVisible = true;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = true;
        CollectionViewResults.IsVisible = true;
        // Without a card the list is empty instead of null, so the section counts as read and
        // shows no tiles.
        model.Pins = Card?.GetPkcs15Pins(model.App) ?? new();
        Dispatcher.Dispatch(delegate {
            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
            ObservableCollection<KeyTile> keyTiles = new();
            model.Pins.ForEach(delegate (PKCS15Object element)
            {
                PKCS15Pin pin = element as PKCS15Pin;
                ButtonTileModel btm = new() { Description = LanguageResource.PKCS15Page_PinTile_Description + " ", TargetType = typeof(ButtonPagePinModel), Buttons = 0, Values = new List<ButtonModel>() };
                ButtonPagePinModel bpm = new() { PinFlags = "", PinLength = pin.StoredLength, PinMaxLength = pin.MaxLength, PinMinLength = pin.MinLength, SoPin = false, PukId = pin.PukAuthId, TokenPin = pin, Unblock = pin.PinReference != 9 };
                KeyTile kt = new(ref btm, pin.Label ?? "", null, 7, delegate (ref ButtonTileModel model)
                {
                    model = null;
                });
                // Looks for the PIN whose auth id equals this PIN's PUK auth id and puts that
                // PIN's label in the tile's value; when several match the last one wins, and when
                // none does the value stays unset.
                model.Pins.ForEach(delegate (PKCS15Object pukelement)
                {
                    PKCS15Authenticator authenticator = (pukelement as PKCS15Pin);
                    if (authenticator.CommonData.AuthID.SequenceEqual(pin.PukAuthId))
                    {
                        kt.TileValue = authenticator.Label;
                    }
                });
                kt.ButtonPageModel = bpm;
                // The length range shows as one number when min and max are equal, e.g. "6", or as
                // "4..8" for min 4 and max 8.
                kt.TileDescription = string.Format(LanguageResource.PKCS15Page_PinTile_Information, pin.StoredLength, pin.MaxLength == pin.MinLength ? pin.MinLength.ToString() : pin.MinLength.ToString() + ".." + pin.MaxLength);
                keyTiles.Add(kt);
            });

            double itemWidth = ActualWidth;
            // 80 is left and right padding of page.
            itemWidth -= 80;
            // 20 is separation between entries
            itemWidth -= 20;
            // 4 is number of elements fully displayed without clipping
            itemWidth /= 4;
            // 18.75 is the smallest factor encountered
            // 40 is minimum height
            double itemHeight = Math.Max(itemWidth / 18.75, 40);
            if (ActualWidth > ActualHeight)
            {
                // Landscape views
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            else
            {
                // Portrait
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }

            CollectionViewResults.ItemsSource = keyTiles;
        });
    }

    /// <summary>
    /// Unlike the other sections this one is read and shown synchronously: its values are bound to
    /// the model's own fields, not to tiles.
    /// </summary>
    private void ShowPKCS15TokenInfo()
    {
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_TokenInfo;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_Install_Button;
        ButtonRefresh.IsVisible = true;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = true;
        CollectionViewResults.IsVisible = true;
        // The token info shows in its own labels (bound to the model): no description and no tiles here.
        LabelKeyDescription.Text = "";
        CollectionViewResults.ItemsSource = null;
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        string label = null, manufacturer = null, flags = null, serialNumber = null;
        // Without a card the call is skipped, so the four values stay null.
        Card?.GetPkcs15TokenInfo(model.App, out label, out manufacturer, out flags, out serialNumber);
        model.Label = label;
        model.Manufacturer = manufacturer;
        model.Flags = flags;
        model.SerialNumber = serialNumber;
        // Worked example: manufacturer "M" and label "L" give "M L". Without a card TokenId is
        // still " ", not null, so the section counts as read until the next Load.
        model.TokenId = model.Manufacturer + " " + model.Label;
        ButtonCreate.IsVisible = false;
    }

    private void ButtonRefresh_Clicked(object sender, EventArgs e)
    {
        // Goes through OnAppearing. With a section selected it re-reads that section. With none
        // selected it reads only the sections that are still null.
        OnAppearing();
    }

    /// <summary>Deletes the selected certificate from the card (its CDF entry and its file) and lists the rest.</summary>
    private void ButtonDelete_Clicked(object sender, EventArgs e)
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        // Does nothing unless the selected tile carries a certificate and a card is present.
        if ((CollectionViewResults.SelectedItem as KeyTile)?.ButtonPageModel is not ButtonPageCertificateModel { TokenCertificate: not null } m || Card == null) return;
        CardResponse response = Card.DeletePkcs15Certificate(model.App, m.TokenCertificate);
        if (!response.Success) PopupHandling.ShowMessage(new()
        {
            IsCancelable = true,
            Title = LanguageResource.PKCS15Page_Help_Title,
            Label = "The certificate could not be deleted (SW " + response.SW.ToString("X4") + ").",
        });
        // The list is read again from the card whether or not the delete worked.
        ShowPKCS15Certificates();
    }

    /// <summary>
    /// The submenu is the page's own SubmenuCollectionView (no flyout to open): the selected section is shown again,
    /// read from the card.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resetting the flag lets the no-application help show once more each time the page
        // appears.
        helpShown = false;
        Submenu_Changed(null, null);
    }

    protected override void OnDisappearing()
    {
        // Do nothing
    }

    /// <summary>
    /// Will be called initially at least once, even if size is -1/-1.
    /// BindingContext events are often called initially, beyond the initial OnPageSizeChanged() run.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPageSizeChanged(object sender, EventArgs e)
    {
        // Width is -1 before the first layout, when nothing can be sized.
        if (Width != -1)
        {
            // The labels span the page minus the left padding taken on both sides.
            LabelKeyDescription.WidthRequest = Width - 2 * Layout.Padding.Left;
            LabelResults.WidthRequest = Width - 2 * Layout.Padding.Left;

            // Same item size formula and column counts as in the sections, so turning the device
            // re-sizes the tiles already shown.
            double itemWidth = ActualWidth;
            // 80 is left and right padding of page.
            itemWidth -= 80;
            // 20 is separation between entries
            itemWidth -= 20;
            // 4 is number of elements fully displayed without clipping
            itemWidth /= 4;
            // 18.75 is the smallest factor encountered
            // 40 is minimum height
            double itemHeight = Math.Max(itemWidth / 18.75, 40);
            if (ActualWidth > ActualHeight)
            {
                // Landscape views
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
            else
            {
                // Portrait
                CollectionViewResults.ItemSize = new Size(itemWidth, itemHeight);
                CollectionViewResults.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
                CollectionViewResults.WidthRequest = -2;
                CollectionViewResults.HeightRequest = -2;
            }
        }
    }
}

/// <summary>The other version's CollectionView members the page uses.</summary>
internal static class CollectionViewExtensions
{
    /// <summary>
    /// Extension members of CollectionView. Both are worked out on each use and keep no state of
    /// their own.
    /// </summary>
    extension(CollectionView view)
    {
        /// <summary>The index of the selected item among the items; -1 for none.</summary>
        public int SelectedIndex => view.ItemsSource.Cast<object>().ToList().IndexOf(view.SelectedItem);

        /// <summary>The size of one item: the ItemTemplate takes it as the view's resources ItemWidth and ItemHeight.</summary>
        public Size ItemSize { set { view.Resources["ItemWidth"] = value.Width; view.Resources["ItemHeight"] = value.Height; } }
    }
}
