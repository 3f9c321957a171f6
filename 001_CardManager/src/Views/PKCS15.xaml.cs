using CardManager.Classes;
using CardManager.ViewModels;
using PCSC.Iso7816;
using SmartCard.EventHandling;
using SmartCard.Reader;
using SmartCard.Util;
using System.Collections.ObjectModel;
using System.Globalization;

namespace CardManager.Views;

public partial class PKCS15 : BasePage
{
	/// <summary>
	/// Write-only view of the page's binding context, as on the other pages.
	/// </summary>
	public PKCS15ViewModel Model
	{
		set => BindingContext = value;
	}

	public PKCS15()
	{
		InitializeComponent();
        BindText();
        DetailTitle = LanguageResource.PKCS15Page_Title;
        SizeChanged += OnPageSizeChanged;
        Model = new PKCS15ViewModel();
    }

    protected void Init()
    {
    }

    /// <summary>
    /// Selects the first PKCS15 application on the card, if there is one, and resets every field
    /// shown so that no data from an earlier card remains.
    /// </summary>
    protected void Load()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        // Calls the static helper that shares this page's class name, inside the page class.
        model.App = PKCS15.getPKCS15AppInCardApps(CardInterface.SelectedApplications).FirstOrDefault();
        if (model.App != null)
        {
            CardInterface.SelectIASECCApplet(model.App.AID);
        }
        model.Label = "";
        model.Id = null;
        model.Keys = null;
        model.Certs = null;
        model.Pins = null;
        model.TokenId = null;
        model.Label = "";
        model.Manufacturer = "";
        model.IdentityURI = "";
        model.HolderName = "";
        model.HolderDoB = "";
        model.SerialNumber = "";
        ContentScrollView.ScrollToAsync(0, 0, false);
        // The help popup is shown only when the intro resource for the current UI culture is empty
        // or missing.
        if (string.IsNullOrEmpty(LanguageResource.ResourceManager.GetString("PKCS15Page_Help_IntroSubmenu00", CultureInfo.CurrentUICulture)))
        {
            PopupHandling.ShowMessage(new()
            {
                IsCancelable = true,
                Title = LanguageResource.PKCS15Page_Help_Title,
                Label = "",
                ResourceExtension = ".md",
            });
        }
    }

    protected void AfterLoad()
    {
        // An empty string means no real submenu is selected; Submenu_Changed treats a model Id of
        // "" as "do nothing".
        SubmenuCollectionView.SelectedItem = "";
    }

    private void Submenu_Changed(object sender, SelectionChangedEventArgs e)
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        // Whenever the selected Submenu changes, user inputs or data shown from the card is no longer valid.
        if (model.Id == null)
        {
            ShowPKCS15Install();
            if (model.App == null)
            {
                // No CaptureWallet, Enum2Go or other PKCS15 application exists
                PopupHandling.ShowMessage(new()
                {
                    IsCancelable = true,
                    Title = LanguageResource.PKCS15Page_Help_Title,
                    Label = "",
                    ResourceExtension = ("Help_Uninitialized_" + CardInterface.CurrentCardType ?? ""),
                });
            }
            if (model.Id == null)
            {
                switch (CardInterface.CurrentCardType)
                {
                    // spark and eHBA cards each have only one target, so the Id is set on a later
                    // dispatch and the install view is drawn again with that Id.
                    case CardType.spark:
                        // Only one possibility left, so just jump straight there
                        Dispatcher.Dispatch(() =>
                        {
                            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                            model.Id = "CaptureWallet";
                            ShowPKCS15Install();
                        });
                        return;
                    case CardType.eHBA:
                        // Only one possibility left, so just jump straight there
                        Dispatcher.Dispatch(() =>
                        {
                            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                            model.Id = "EmpowermentKey";
                            ShowPKCS15Install();
                        });
                        return;
                }
            }
        }
        else if (model.Id == "")
        {
            // Do nothing when an empty Submenu is selected after this
        }
        else if (SubmenuCollectionView.SelectedItem == null)
        {
            // With no item selected, only the sections that have not been loaded yet (still null)
            // are read from the card.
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

    private void ShowPKCS15Install()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Install;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_Install_Button;
        ButtonRefresh.IsVisible = false;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.Text = LanguageResource.PKCS15Page_Install_Label;
        if (model.Id == null)
        {
            if (CardInterface.CurrentCardType == CardType.spark)
            {
                LabelKeyDescription.Text = LanguageResource.DeskTopWallet_PrepareBrowserTransfer;
                ButtonCreate.Text = LanguageResource.DeskTopWallet_PrepareBrowserTransfer;
            }
            else if (CardInterface.CurrentCardType == CardType.eHBA)
            {
                LabelKeyDescription.Text = LanguageResource.eHBAPage_ImportEmpowermentKey;
                ButtonCreate.Text = LanguageResource.eHBAPage_ImportEmpowermentKeyButton;
            }
        }
        LabelKeyDescription.IsVisible = true;
        ButtonCreate.IsVisible = true;
    }

    private void ButtonCreate_Clicked(object sender, EventArgs e)
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        if (CardInterface.CurrentCardType == CardType.spark)
        {
            if (model.Id == null)
            {
                PopupHandling.ShowMessage(new()
                {
                    IsCancelable = true,
                    Title = LanguageResource.PKCS15Page_Help_Title,
                    Label = LanguageResource.DeskTopWallet_DesktopWalletTransfer,
                });
            }
        }
        else if (CardInterface.CurrentCardType == CardType.eHBA)
        {
            // This screen is only shown to explain what to do.
        }
        else
        {
            CardInterface.GetCardResponse(new CreateEnrollApplicationRequest { AID = PKCS15.SPARKAID }, delegate (byte[] success)
            {
                PopupHandling.ShowYesNoCancel(new()
                {
                    IsCancelable = true,
                    Title = LanguageResource.PKCS15Page_Confirmation_Title,
                    Label = LanguageResource.PKCS15Page_Install_ConfirmDelete,
                }, CallCapturePkcsInitialize);
            }, delegate (byte[] failure)
            {
                CallCapturePkcsInitialize(false, null);
            }, new GenerateInputRequest[] { new() {
                            InputRequest = 0x10,
                            Description = "Type AID. The presence of a SPARC AID determines if the wallet can be created.",
                            Label = "SPARC AID",
                            Placeholder = "D27600006601",
                            MinLength = 1,
                            MaxLength = 16
                        } });
        }
    }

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
        model.Keys = PKCS15.GetPkcs15Keys(model.App);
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
            // Four columns fit the width: for 1000 wide, (1000 - 80 - 20) / 4 = 225, and 225 /
            // 18.75 = 12, so the 40 minimum height applies.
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
                // Landscape uses 4 columns and portrait 2, but the item width is always computed
                // for 4.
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
                // The button model built above is not handed to the tile here; only the button
                // tile model is passed by reference.
                KeyTile keyTile = new(ref buttonTileModel, key.Label ?? "", null, 15, delegate (ref ButtonTileModel model)
                {
                });
                keyTile.TileValue = key.SubjectDN as string;
                keyTiles.Add(keyTile);
            }
            if (model.Keys.Count == 0 && model.Id != null)
            {
                LabelKeyDescription.Text = LanguageResource.PKCS15Page_Info_KeyCreate;
            }

            CollectionViewResults.ItemsSource = keyTiles;
        });
    }

    private void ShowPKCS15Certificates()
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        LabelHeading.Text = LanguageResource.PKCS15Page_Menu_Cert;
        LabelHeading.IsVisible = true;
        ButtonCreate.Text = LanguageResource.PKCS15Page_ReenrollCertificate_Button;
        ButtonRefresh.IsVisible = true;
        ButtonDelete.IsVisible = false;
        LabelKeyDescription.Text = LanguageResource.PKCS15Page_Information_ConnectedCard;
        LabelKeyDescription.IsVisible = true;
        LabelResults.IsVisible = true;
        CollectionViewResults.IsVisible = true;
        model.Certs = PKCS15.GetPkcs15Certificates(model.App);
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
            // Keys are matched to certificates by Label. Each match is queued as its own dispatch,
            // so it runs after this dispatch has set ItemsSource.
            if (model.Keys != null)
            {
                model.Keys.ToList().ForEach(delegate (PKCS15Object element)
                {
                    PKCS15Key key = element as PKCS15Key;

                    Dispatcher.Dispatch(delegate {
                        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                        PKCS15Certificate certificate = model.Certs.ToList().Find((cert) => cert.Label == key.Label) as PKCS15Certificate;
                        if (certificate != null)
                        {
                            keyTiles.ToList().ForEach(delegate (KeyTile tile)
                            {
                                PKCS15Key element = (tile.ButtonPageModel as ButtonPageCertificateModel).TokenKey as PKCS15Key;
                                if (element.Label == key.Label)
                                {
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertName = "EE CERT";
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertIssuer = LanguageResource.PKCS15Page_CertTile_CertIssuer + " " + certificate.IssuerDN;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).CertSubject = LanguageResource.PKCS15Page_CertTile_CertSubject + " " + certificate.SubjectDN;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).KeyType = key.KeyType;
                                    (tile.ButtonPageModel as ButtonPageCertificateModel).TokenCertificate = certificate;
                                    tile.TileDescription = (certificate.SubjectDN as string);
                                }
                            });
                        }
                    });
                });
            }
            model.Certs.ToList().ForEach(delegate (PKCS15Object element)
            {
                PKCS15Certificate certificate = element as PKCS15Certificate;

                // Certificates with no key of the same Label get their own "OTHER" tile with
                // KeyType -1.
                if (model.Keys == null || model.Keys.ToList().Find((key) => key.Label == certificate.Label) == null)
                {
                    Dispatcher.Dispatch(delegate {
                        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
                        KeyTile element = keyTiles.ToList().Find((tile) => tile.ButtonPageModel != null && (tile.ButtonPageModel as ButtonPageCertificateModel).TokenKey.Label == certificate.Label);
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
                                KeyType = -1,
                                TokenCertificate = certificate
                            };
                            KeyTile keyTile = new(ref buttonTileModel, certificate.Label ?? "", null, 15, delegate (ref ButtonTileModel model)
                            {
                            });
                            keyTile.TileValue = certificate.SubjectDN as string;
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
            if (model.Certs.Count == 0)
            {
                LabelKeyDescription.Text = LanguageResource.PKCS15Page_Info_CertCreate;
            }

            CollectionViewResults.ItemsSource = keyTiles;
        });
    }

    private void ShowCert_Clicked(object sender, EventArgs e)
    {
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        CardInterface.SelectIASECCApplet(model.App.AID);
    }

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
        model.Pins = PKCS15.GetPkcs15Pins(model.App);
        Dispatcher.Dispatch(delegate {
            PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
            ObservableCollection<KeyTile> keyTiles = new();
            model.Pins.ForEach(delegate (PKCS15Object element)
            {
                PKCS15Pin pin = element as PKCS15Pin;
                ButtonTileModel btm = new() { Description = LanguageResource.PKCS15Page_PinTile_Description + " ", TargetType = typeof(ButtonPagePinModel), Buttons = 0, Values = new List<ButtonModel>() };
                // Unblock is offered for every PIN except reference 9.
                ButtonPagePinModel bpm = new() { PinFlags = "", PinLength = pin.StoredLength, PinMaxLength = pin.MaxLength, PinMinLength = pin.MinLength, SoPin = false, PukId = pin.PukAuthId, TokenPin = pin, Unblock = pin.PinReference != 9 };
                KeyTile kt = new(ref btm, "", null, 7, delegate (ref ButtonTileModel model)
                {
                    model = null;
                });
                // The PUK name is the label of the entry whose AuthID equals this PIN's PukAuthId;
                // if several match, the last one wins.
                model.Pins.ForEach(delegate (PKCS15Object pukelement)
                {
                    PKCS15Authenticator authenticator = (pukelement as PKCS15Pin);
                    if (authenticator.CommonData.AuthID.SequenceEqual(pin.PukAuthId))
                    {
                        kt.TileValue = authenticator.Label;
                    }
                });
                kt.TileDescription = string.Format(LanguageResource.PKCS15Page_PinTile_Information, pin.StoredLength, pin.MaxLength == pin.MinLength ? pin.MinLength.ToString() : pin.MinLength.ToString() + ".." + pin.MaxLength);
                keyTiles.Add(kt);
            });

            // Unlike the keys and certificates views, the 80 padding is not subtracted here, so
            // pin tiles come out wider.
            double itemWidth = ActualWidth;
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
        PKCS15ViewModel model = BindingContext as PKCS15ViewModel;
        PKCS15.GetPkcs15TokenInfo(model.App, out string label, out string manufacturer, out string identityURI, out string holderName, out string holderDoB, out string serialNumber);
        model.Label = label;
        model.Manufacturer = manufacturer;
        model.IdentityURI = identityURI;
        model.HolderName = holderName;
        model.HolderDoB = holderDoB;
        model.SerialNumber = serialNumber;
        // The token id is "Manufacturer Label"; once set, it stops the combined reload in
        // Submenu_Changed from reading the token info again.
        model.TokenId = model.Manufacturer + " " + model.Label;
        ButtonCreate.IsVisible = false;
    }

    private void ButtonRefresh_Clicked(object sender, EventArgs e)
    {
        OnAppearing();
    }

    private void ButtonDelete_Clicked(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// async void: exceptions thrown in Task.Run reach the synchronization context and are not
    /// returned to any caller.
    /// </summary>
    protected async override void OnAppearing()
    {
        // Call in background to avoid blocking the main thread. This also yields the main thread in case that no control is accessed always.
        await Task.Run(delegate {
            if (Submenu == null)
            {
                // Open the submenu
                Dispatcher.Dispatch(delegate {
                    var menu = MenuButton as IFlyoutView;

                    if (menu != null)
                        menu.IsPresented = true;
                });
                // Polls every 10 ms on a worker thread until the flyout has created Submenu; if it
                // never does, this loop never ends.
                do
                {
                    // Wait until it has been opened before setting SelectedSubmenu
                    Task.Delay(10).Wait();
                } while (Submenu == null);
                Dispatcher.Dispatch(() =>
                {
                    // Resetting the selection to "" before closing the menu and calling
                    // Submenu_Changed makes the update start from the model Id, not from a submenu
                    // index.
                    SubmenuCollectionView.SelectedItem = "";
                    // Close the submenu
                    Dispatcher.Dispatch(delegate {
                        var menu = MenuButton as IFlyoutView;

                        if (menu != null)
                            menu.IsPresented = false;
                    });
                    Submenu_Changed(null, null);
                });
            }
        });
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
        // Width is -1 before the first layout, so the labels are sized only after that.
        if (Width != -1)
        {
            LabelKeyDescription.WidthRequest = Width - 2 * Layout.Padding.Left;
            LabelResults.WidthRequest = Width - 2 * Layout.Padding.Left;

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
