using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using libSmartCard;
using libSmartCard.Utility;

namespace CardManager.Views;

public partial class BaseCSP4 : BasePage
{
    private BaseCSP4ViewModel _model;

    /// <summary>
    /// Raised while the pickers are filled from the settings, so their change handlers return early
    /// instead of acting on restored values.
    /// </summary>
    bool bIsLoading;

    // the page's busy bar whose popups this page answers (their tags come to OnPopupTag)
    private PageActivityIndicator popupHost;

    public BaseCSP4ViewModel Model
    {
        get => _model;
        set => this.BindingContext = _model = value;
    }

    private SmartCard Card => _global?.MyCard;

    public BaseCSP4(IFileSaver fileSaver)
    {
        _fileSaver = fileSaver;
        // The file saver is assigned before Init, which builds the page and its view model.
        Init();
    }

    protected override void Init()
    {
        InitializeComponent();
        // The page's own view: the subscription ends with the page (BasePage moves the content into its layout,
        // which unloads and loads it again, so it is not removed on Unloaded).
        SubmenuCollectionView.SelectionChanged += Submenu_Changed;

        PickerCacheMode.ItemsSource = Enum.GetNames<CacheMode>();
        PickerPinCacheType.ItemsSource = Enum.GetNames<PinCacheMode>();

        Model = new BaseCSP4ViewModel
        {
            Submenu = new() { new() { Id = "1", Name = "CSP config" }, new() { Id = "2", Name = "TSEC file" }, new() { Id = "3", Name = "Map file" }, new() { Id = "4", Name = "File system" } }
        };
    }

    /// <summary>
    /// Reads the driver settings (with no driver installed the config says so in the notification), the card's
    /// containers and its CSP file system.
    /// </summary>
    protected override void Load()
    {
        _model.GlobalIni = _global;
        if (_global?.CurrentPageActivityIndicator != null && popupHost != _global.CurrentPageActivityIndicator)
        {
            popupHost = _global.CurrentPageActivityIndicator;
            popupHost.TagSelected += OnPopupTag;
        }
        _model.CSPConfig = Card == null ? null : new BaseCSP4Config(NotificationView, Card, _global.MyVersion);
        ShowSettings();
        LoadContainers();
        LoadFileSystem();
    }

    private void Submenu_Changed(object? sender, SelectionChangedEventArgs e)
    {
        _model.SelectedSubmenu = e.CurrentSelection.FirstOrDefault() as BaseCSP4ViewModel.SubmenuItem;
        _model.SelectedSubmenuIndex = int.TryParse(_model.SelectedSubmenu?.Id, out int i) ? i : 0;

        // Nothing can be shown without a card, so the notification says so and the view is left
        // as it is.
        if (_model.CardConnected == false)
        {
            NotificationView.DisplayNotification("No card", NotificationType.Warning);
            return;
        }

        // An index of zero or below means no submenu is chosen, so the content area is hidden.
        ContentScrollView.IsVisible = _model.SelectedSubmenuIndex > 0;

        // Index 1 is the config, 2 the TSEC file, 3 the map file, 4 the file system.
        FrameLayoutGrid.IsVisible = _model.SelectedSubmenuIndex == 1;
        TsecStackLayout.IsVisible = _model.SelectedSubmenuIndex == 2;
        MapStackLayout.IsVisible = _model.SelectedSubmenuIndex == 3;
        FileSystemStackLayout.IsVisible = _model.SelectedSubmenuIndex == 4;
        switch (_model.SelectedSubmenuIndex)
        {
            case 1:
                ShowCSPConfig();
                break;
            case 2:
                ShowTSECFile();
                break;
            case 3:
                ShowMapFile();
                break;
            case 4:
                ShowFileSystem();
                break;
        }
    }

    private void ShowCSPConfig() => ShowSettings();

    private void ShowSettings()
    {
        bIsLoading = true;
        PickerCacheMode.IsVisible = _model.CSPConfig?.RegTCOSCacheMode == true;
        PickerCacheMode.SelectedIndex = _model.CSPConfig == null ? -1 : _model.CSPConfig.RegCacheMode & 0x07;
        PickerPinCacheType.SelectedIndex = _model.CSPConfig == null ? -1 : _model.CSPConfig.RegPinCacheMode;
        bIsLoading = false;
    }

    /// <summary>Writes a driver setting, then shows the settings read again.</summary>
    private void ChangeSetting(Action<BaseCSP4Config> set)
    {
        BaseCSP4Config config = _model.CSPConfig;
        if (config == null) return;
        set(config);
        config.Refresh();
        _model.CSPConfig = null; // the same object: set again, so the bindings read its new values
        _model.CSPConfig = config;
        ShowSettings();
    }

    private void ButtonPinPad_Clicked(object? sender, EventArgs e) => ChangeSetting(c => c.SetPinPad(!c.RegPinPad));

    private void ButtonLogging_Clicked(object? sender, EventArgs e) => ChangeSetting(c => c.SetLogLevel(!c.RegLogLevel));

    /// <summary>Switches the TCOS cache; while it is on, the cache mode picker shows.</summary>
    private void ButtonTcosCache_Clicked(object? sender, EventArgs e) => ChangeSetting(c => c.SetTCOSCacheMode(!c.RegTCOSCacheMode));

    private void PickerCacheMode_Changed(object? sender, EventArgs e)
    {
        // Restoring settings sets the picker, and that must not write the setting.
        if (bIsLoading)
            return;

        ChangeSetting(c => c.SetCacheMode(PickerCacheMode.SelectedIndex));
    }

    private void ButtonKeyGen_Clicked(object? sender, EventArgs e) => ChangeSetting(c => c.SetGAKP(!c.KeyGen));

    private void PickerPinCacheType_Changed(object? sender, EventArgs e)
    {
        if (!bIsLoading)
            ChangeSetting(c => c.SetPinCacheMode(PickerPinCacheType.SelectedIndex));
    }

    /// <summary>Shows the settings of the card's configuration file E003.</summary>
    private void ButtonCardConfig_Clicked(object? sender, EventArgs e)
    {
        BaseCSP4Config config = _model.CSPConfig;
        if (config == null) return;
        config.CheckCardCF();
        _model.CSPConfig = null;
        _model.CSPConfig = config;
        ShowSettings();
    }

    /// <summary>Resets the chosen areas of the card's CSP application (ResetMscpPopup), then reads the containers again.</summary>
    private async void ButtonReset_Clicked(object? sender, EventArgs e)
    {
        if (Card == null) return;
        await this.ShowPopupAsync(new ResetMscpPopup(Card) { DeleteableCSPFiles = _model.MyContainer.Where(c => c.Guid != "").Select(c => c.Guid).ToArray() });
        LoadContainers();
    }

    /// <summary>Reads the containers (map and TSEC file) from the card into both lists.</summary>
    private void LoadContainers()
    {
        _model.MyContainer = Card?.GetMiniDriverContainers() ?? Array.Empty<MiniDriverContainerInfo>();
        var tsec = new BaseCSP4TSECFileView(Card, _global?.MyVersion, _model.MyContainer);
        tsec.LoadData();
        // the keys a container can be associated with: none, or the key of another container
        foreach (var row in tsec.ContainerData)
            row.AssociatedKeyList = _model.MyContainer.Where(c => c.Guid != "" && c.Index != row.Index)
                .Select(c => new KeyValuePair<string, byte>(c.SecretId.ToString("X2") + " " + c.Guid, c.SecretId))
                .Prepend(new KeyValuePair<string, byte>("none", 0)).ToList();
        _model.TSECFile = tsec;
        var map = new BaseCSP4MapFile(Card, _global?.MyVersion, _model.MyContainer);
        map.LoadData();
        _model.MapFile = map;
    }

    // User File Commands
    private void ShowTSECFile() => LoadContainers();

    private void ButtonReadBinaryTSEC_Clicked(object? sender, EventArgs e) => LoadContainers();

    private static BaseCSP4ViewModel.ContainerData Row(object? sender) => (BaseCSP4ViewModel.ContainerData)((BindableObject)sender!).BindingContext;

    /// <summary>Deletes the container (not when another container is associated with its key); a popup tells the result.</summary>
    private void ButtonDeleteTSECFile_Clicked(object? sender, EventArgs e)
    {
        _model.TSECFile.Delete(Row(sender).Index);
        LoadContainers();
    }

    /// <summary>Asks whether to associate the container with the chosen key (the answer comes to OnPopupTag).</summary>
    private void PickerAssociatedKey_Changed(object? sender, EventArgs e)
    {
        if (bIsLoading || sender is not Picker { SelectedItem: KeyValuePair<string, byte> key })
            return;

        _model.TSECFile.ChangeAssociatedKey(Row(sender).SecretId, key.Value);
    }

    // Map File Commands
    private void ShowMapFile() => LoadContainers();

    private void ButtonReadBinary_Clicked(object? sender, EventArgs e) => LoadContainers();

    /// <summary>Clears the list shown (the card keeps its map file; Read shows it again).</summary>
    private void DeleteMapFile_Clicked(object? sender, EventArgs e)
    {
        var map = new BaseCSP4MapFile(Card, _global?.MyVersion, Array.Empty<MiniDriverContainerInfo>());
        map.LoadData();
        _model.MapFile = map;
    }

    private void MarkDefault_Clicked(object? sender, EventArgs e)
    {
        CardResponse r = Card.SetDefaultContainer(_model.MyContainer[Row(sender).Index]);
        if (!r.Success)
            NotificationView.DisplayNotification("The card answered " + r.SW.ToString("X4"), NotificationType.Fail);
        LoadContainers();
    }

    // File System Commands
    private void ShowFileSystem() => LoadFileSystem();

    /// <summary>Lists the files of the card's CSP application.</summary>
    private void LoadFileSystem()
    {
        var fileSystem = new BaseCSP4FileSystem(Card, _global?.MyVersion);
        fileSystem.Refresh();
        _model.FileSystem = fileSystem;
        FileDataLabel.Text = "";
    }

    /// <summary>Shows the content of the file (hex).</summary>
    private void ShowFile_Clicked(object? sender, EventArgs e)
    {
        var entry = (FileEntry)((BindableObject)sender!).BindingContext;
        Card.SelectFileByID(new byte[] { 0x3F, 0x00 });
        Card.SelectFileByID(Client.DefaultPinHelper.AdfByteArray);
        CardResponse r = Card.SelectFilebyID(entry.MyID);
        if (r.Success && entry.MyTag == "EF") r = Card.readBinaryFile();
        FileData = r.Success ? r.Response : Array.Empty<byte>();
        ShowFileData(FileData);
    }

    private byte[] FileData = Array.Empty<byte>();

    private void ShowFileData(byte[] data) => FileDataLabel.Text = libPCSC.HelperClass.HexValuesToHexString(data);

    /// <summary>Asks whether to delete the file (the answer comes to OnPopupTag).</summary>
    private void ButtonDeleteFile_Clicked(object? sender, EventArgs e)
    {
        _model.FileSystem.Delete((FileEntry)((BindableObject)sender!).BindingContext);
    }

    /// <summary>
    /// The answers of the confirmation popups: "CSP4FileSystem_Back:&lt;ID&gt;::&lt;Tag&gt;" deletes the file of the CSP
    /// application, "CSP4TSECFileView_Back:&lt;secret id&gt;::&lt;key&gt;" associates the container with the key.
    /// </summary>
    private void OnPopupTag(string tag)
    {
        string[] parts = tag.Split(':');
        if (Card == null || parts.Length != 4)
            return;
        if (parts[0] == "CSP4FileSystem_Back")
        {
            Card.SelectFileByID(new byte[] { 0x3F, 0x00 });
            Card.SelectFileByID(Client.DefaultPinHelper.AdfByteArray);
            CardResponse r = Card.deleteFile(parts[1]);
            if (!r.Success)
                NotificationView.DisplayNotification("The card answered " + r.SW.ToString("X4"), NotificationType.Fail);
            LoadFileSystem();
        }
        else if (parts[0] == "CSP4TSECFileView_Back")
        {
            Card.SetAssociatedKey(_model.MyContainer.First(c => c.SecretId.ToString("X2") == parts[1]), byte.Parse(parts[3]));
            LoadContainers();
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Idiom != DeviceIdiom.Desktop)
            return;

        ContentStackLayout.Spacing = (Scaled(ContentStackLayoutSpacing));
        MapStackLayout.Spacing = Scaled(MapStackLayoutSpacing);
    }
}
