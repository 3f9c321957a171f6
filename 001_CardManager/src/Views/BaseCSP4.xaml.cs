using CardManager.Classes;
using CardManager.Constants;
using CardManager.Controls;
using CardManager.Resources;
using CardManager.Structures.TLV;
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
    /// Submenu_Changed loops while this flag is true, so each Show* method it reaches must clear it
    /// or the loop never ends. It starts true so the first visit to a submenu picks that view's
    /// first option.
    /// </summary>
    bool bAutoSelectFirst = true;

    /// <summary>
    /// Raised while the pickers are filled from the settings, so their change handlers return early
    /// instead of acting on restored values.
    /// </summary>
    bool bIsLoading;

    // the page's busy bar whose popups this page answers (their tags come to OnPopupTag)
    private PageActivityIndicator popupHost;

    // what the page's handlers call: read the card's containers, report a result, delete a file
    private delegate Task ShowResult(int result, string text = null, object data = null);
    private Func<Task> _getCsp;
    private ShowResult _showResult;
    private Action<FileEntry> _fileDelete;

    /// <summary>
    /// Restores saved settings into the new view model. Properties in the exclude list are never
    /// restored because they describe the current selection or a PIN, not a preference.
    /// </summary>
    public BaseCSP4ViewModel Model
    {
        get => _model;
        set
        {
            this.BindingContext = _model = value;

            // Raised while settings are written back, so picker change handlers that check it
            // return early instead of acting on restored values.
            bIsLoading = true;

            var excludeList = new List<string>()
            {
                "SelectedSubmenuIndex",
                "SelectedPinKeyIndex",
                "SelectedPinIndex",
                "PinValue",
                "LastMappingMode",
            };

            string? setting;

            try
            {
                // The setting is stored as a string and converted to the property's type. One
                // value that cannot be converted ends the whole loop in the catch, so any
                // properties after it keep their defaults.
                foreach (var p in typeof(BaseCSP4ViewModel).GetProperties())
                {
                    if (excludeList.Contains(p.Name))
                        continue;

                    setting = Global.AppGlobalSettings.ReadValue(p.Name);

                    if (setting != null)
                        p.SetValue(_model, Convert.ChangeType(setting, p.PropertyType));
                }
            }
            catch (Exception) { }

            bIsLoading = false;
        }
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

        if (Device.Idiom == TargetIdiom.Desktop)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            (this.ContentStackLayout.Spacing, this.Padding) =
                (ContentStackLayoutSpacingWeb, PaddingWeb);

            (SubmenuCollectionView.Background) =
                Colors.DodgerBlue;

            (DetailMapName.Scale) =
                (SharedDetailMapNameScale);
            (DetailTsecName.Scale) =
                (SharedDetailMapNameScale);

            (FiletsecFrame.BackgroundColor, SecureChannelFrame.BackgroundColor, LoggingFrame.BackgroundColor, TcosCacheFrame.BackgroundColor, KeyGenFrame.BackgroundColor, ResetFrame.BackgroundColor, ProtocolFrame.BackgroundColor, MscpFrame.BackgroundColor, EuiccFrame.BackgroundColor) =
                (Colors.LightGray, Colors.LightGray, Colors.LightGray, Colors.LightGreen, Colors.LightBlue, Colors.LightSalmon, Colors.LightSalmon, Colors.LightSkyBlue, Colors.LightYellow);
        }
        else
            SubmenuCollectionView.BackgroundColor =
                Colors.LightBlue;

        var resourceIcons = new CardManagerResourceIcons() { Width = 128, Height = 128 };


        ShowFile.Source =
            resourceIcons.GetResourceIcon("explorer.svg") ??
            default!;

        MenuButtonMapFile.Source =
            resourceIcons.GetResourceIcon("earth.svg") ??
            default!;

        PickerCacheMode.ItemsSource = Enum.GetNames<CacheMode>();
        PickerPinCacheType.ItemsSource = Enum.GetNames<PinCacheMode>();
        PickerMapModeStatus.ItemsSource = Enum.GetNames<MapMode>();

        // These delegates are assigned before the view model is created, so handlers that run
        // during binding can already call them.
        _getCsp = GetCspDataAsync;
        _showResult = ShowResultAsync; 
        _fileDelete = Delete;

        // Going through the Model setter also restores the saved settings and sets BindingContext.
        BindingContext = Model = new BaseCSP4ViewModel();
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

    /// <summary>Reads the card's containers (map and TSEC file) again.</summary>
    private Task GetCspDataAsync()
    {
        LoadContainers();
        return Task.CompletedTask;
    }

    /// <summary>Shows the text of a result in the page's notification (a result without text shows nothing).</summary>
    private Task ShowResultAsync(int result, string text = null, object data = null)
    {
        if (text != null)
            NotificationView.DisplayNotification(text, NotificationType.Warning);
        return Task.CompletedTask;
    }

    private void Submenu_Changed(object? sender, SelectionChangedEventArgs e)
    {
        _model.SelectedSubmenu = e.CurrentSelection.FirstOrDefault() as BaseCSP4ViewModel.SubmenuItem;
        _model.SelectedSubmenuIndex = int.TryParse(_model.SelectedSubmenu?.Id, out int i) ? i : 0;

        // Nothing can be shown without a card, so an error result is reported and the view is left
        // as it is.
        if (_model.CardConnected == false)
        {
            _showResult(0x6, null, null);
            _showResult(0x9, Texts.CSP_NoCard);
            return;
        }

        // An index of zero or below means no submenu is chosen, so the content area is hidden.
        if (_model.SelectedSubmenuIndex <= 0)
        {
            ContentScrollView.IsVisible = false;
            return;
        }

        // In script-launcher mode only the configuration submenu (index 1) can be opened.
        if ((_model.ScriptLauncher == true) && (_model.SelectedSubmenuIndex > 1))
        {
            return;
        }

        ContentScrollView.IsVisible = true;

        // Index 1 is the config, 2 the TSEC file, 3 the map file, 4 the file system. The sections the Show*
        // methods take out of the layout are put back first, in their order.
        FrameLayoutGrid.IsVisible = _model.SelectedSubmenuIndex == 1;
        TsecStackLayout.IsVisible = _model.SelectedSubmenuIndex == 2;
        MapStackLayout.IsVisible = _model.SelectedSubmenuIndex == 3;
        FileSystemStackLayout.IsVisible = _model.SelectedSubmenuIndex == 4;
        foreach (View section in new View[] { TsecStackLayout, MapStackLayout, FileSystemStackLayout, PinStackLayout })
        {
            ContentStackLayout.Remove(section);
            ContentStackLayout.Add(section);
        }

        // On a PC/SC reader, opening any submenu other than 6 and below 8 re-arms auto-select, so
        // its first option is chosen again.
        if (_model.IsPcscReader && (_model.SelectedSubmenuIndex != 6) && (_model.SelectedSubmenuIndex < 8))
            bAutoSelectFirst = true;

        // Each Show* method clears bAutoSelectFirst on its first pass; ShowCSPConfig then runs a
        // second pass itself to build the layout. Indexes outside 1 to 4 clear the flag to end the
        // loop.
        do
        {
            switch (_model.SelectedSubmenuIndex)
            {
                case 0:
                    break;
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
                default:
                    bAutoSelectFirst = false;
                    break;
            }
        }
        while (bAutoSelectFirst);
    }

    private void ShowCSPConfig()
    {
        if (bAutoSelectFirst)
        {
            _model.SelectedPinKeyIndex = 0;
            // On the auto-select pass the first PIN option is chosen; the second pass builds the
            // layout for it.
            _model.SelectedPinIndex = 1;

            bAutoSelectFirst = false;
            ShowCSPConfig();
            return;
        }
        else if (_model.SelectedPinIndex == 0)
            _model.SelectedPinIndex++;

        // Every optional section is removed first, so adding them again never makes duplicates.
        ContentStackLayout.Remove(PinStackLayout);

        // The TSEC section's position is read before it is removed, so it can be put back in the
        // same place. If it was not in the layout, IndexOf returns -1 and the Insert below will
        // throw.
        int index = ContentStackLayout.IndexOf(TsecStackLayout);

        ContentStackLayout.Remove(TsecStackLayout);

        ContentStackLayout.Remove(MapStackLayout);

        ContentStackLayout.Remove(FileSystemStackLayout);

        bool eitherOff, bothOff;

        // eitherOff is true when either flag is off, and bothOff only when both are off. Each
        // frame below is shown for one combination of CachePIN and IsSecureMessaging.
        eitherOff =
            (_model.CachePIN == false) ||
            (_model.IsSecureMessaging == false);

        bothOff =
            (_model.CachePIN == false) &&
            (_model.IsSecureMessaging == false);

        // PIN index 1 shows the PIN section, 2 shows TSEC, and 3 shows both.
        if ((_model.SelectedPinIndex == 1) | (_model.SelectedPinIndex == 3))
        ContentStackLayout.Add(PinStackLayout);

        if ((_model.SelectedPinIndex == 2) | (_model.SelectedPinIndex == 3))
        {
            ContentStackLayout.Insert(index, TsecStackLayout);

            TrySelectEcceProtocolSCP11(_model.IsMultiSCPInterface, _model.SelectedInterfaceIndex);
        }

        SetAuthentificationHandlerInterface();

        FiletsecFrame.IsVisible =
            (_model.CachePIN == true) &&
            (_model.IsSecureMessaging == true);

        SecureChannelFrame.IsVisible = !eitherOff;

        if (!_model.IsCommandLine)
        {
            LoggingFrame.IsVisible =
                (_model.CachePIN == false) &&
                (_model.IsSecureMessaging == false);
        }

        // In command-line mode, or whenever either flag is on, these frames are hidden. This
        // overrides the logging visibility set just above.
        if ((_model.IsCommandLine) || (!bothOff))
        {
            LoggingFrame.IsVisible = false;
            TcosCacheFrame.IsVisible = false;
            KeyGenFrame.IsVisible = false;
            ResetFrame.IsVisible = false;
        }
        else
        {
            TcosCacheFrame.IsVisible = bothOff;
            KeyGenFrame.IsVisible = bothOff;
            ResetFrame.IsVisible = _model.IffyCards;
        }

        ProtocolFrame.IsVisible =
            (_model.CachePIN == true) &&
            (_model.IsSecureMessaging == false);

        MscpFrame.IsVisible =
            (_model.CachePIN == true) &&
            (_model.IsSecureMessaging == true) &&
            (_model.PreferMSE) &&
            (_model.PreferSCP03);

        // The eUICC frame follows the MSCP frame's visibility exactly.
        EuiccFrame.IsVisible = MscpFrame.IsVisible;

        ShowSettings();
    }

    /// <summary>The other version chose the card interface's SCP11 protocol here; this version has no secure channel.</summary>
    private void TrySelectEcceProtocolSCP11(bool isMultiSCPInterface, int interfaceIndex) { }

    /// <summary>The other version set the interface's authentication handler here; this version has none.</summary>
    private void SetAuthentificationHandlerInterface() { }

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
        RefreshSettings();
    }

    /// <summary>Reads the driver settings again and shows them.</summary>
    private void RefreshSettings()
    {
        BaseCSP4Config config = _model.CSPConfig;
        if (config == null) return;
        config.Refresh();
        _model.CSPConfig = null; // the same object: set again, so the bindings read its new values
        _model.CSPConfig = config;
        ShowSettings();
    }

    private void ButtonPinPad_Clicked(object? sender, EventArgs e)
    {
        _ = PinHandling(_showResult, true, false);
    }

    /// <summary>Switches the PIN pad setting (pinPad), or writes the PIN cache mode the picker shows.</summary>
    private Task PinHandling(ShowResult showResult, bool pinPad, bool unused)
    {
        if (pinPad)
            ChangeSetting(c => c.SetPinPad(!c.RegPinPad));
        else if (!bIsLoading)
            ChangeSetting(c => c.SetPinCacheMode(PickerPinCacheType.SelectedIndex));
        return Task.CompletedTask;
    }

    private void ButtonLogging_Clicked(object? sender, EventArgs e)
    {
        // While single commands are disabled, logging cannot be toggled.
        if (_global.DisableSingleCommands)
            return;

        _model.Logging = !_model.Logging;

        RefreshSettings();
    }

    /// <summary>Switches the TCOS cache; while it is on, the cache mode picker shows.</summary>
    private void ButtonTcosCache_Clicked(object? sender, EventArgs e)
    {
        ChangeSetting(c => c.SetTCOSCacheMode(!c.RegTCOSCacheMode));

        if (!PickerCacheMode.IsVisible)
            return;

        PickerCacheMode.Focus();
    }

    private void PickerCacheMode_Changed(object? sender, EventArgs e)
    {
        // Restoring settings sets the picker, and that must not clear the cache.
        if (bIsLoading)
            return;

        PickerCacheMode.IsVisible = false;

        _ = ClearTcosCache();
    }

    /// <summary>
    /// Writes the cache mode picked and empties the card's cache file (cardcf), so the driver fills its TCOS cache
    /// again in that mode.
    /// </summary>
    private Task ClearTcosCache()
    {
        ChangeSetting(c => c.SetCacheMode(PickerCacheMode.SelectedIndex));
        // the settings shown again show the picker while the TCOS cache is on: the pick has closed it
        PickerCacheMode.IsVisible = false;
        ShowCardAnswer(Card.ResetCardOS(false, false, true, false));
        return Task.CompletedTask;
    }

    private void ButtonKeyGen_Clicked(object? sender, EventArgs e)
    {
        _model.KeyGenExecute = !_model.KeyGenExecute;

        RefreshSettings();
    }

    private void PickerPinCacheType_Changed(object? sender, EventArgs e)
    {
        PinHandling(_showResult, false, false);
    }

    /// <summary>Asks before the card's configuration file E003 is read (the answer comes to OnPopupTag).</summary>
    private void ButtonCardConfig_Clicked(object? sender, EventArgs e) => _model.CSPConfig?.UpdateCardCF();

    /// <summary>Shows the settings of the card's configuration file E003.</summary>
    private void ShowCardConfig()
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

    private void ButtonInitMSCP_Clicked(object? sender, EventArgs e)
    {
        InitializeMSmartCardProfile();
    }

    // container slots of a CSP application the page creates
    const int MscpSlots = 4;

    /// <summary>
    /// Creates the card's MSCP (minidriver) profile: the CSP application with its map, TSEC, cache and card applications
    /// files; then shows its containers and files.
    /// </summary>
    private void InitializeMSmartCardProfile()
    {
        ShowCardAnswer(Card.CreateCspApplication(MscpSlots));
        LoadContainers();
        LoadFileSystem();
    }

    private void ButtonProtocol_Clicked(object? sender, EventArgs e)
    {
        // Leaving SCP11bs turns FCP responses on, unless the card's response has tag 11 set to
        // true.
        if (_model.ProtocolSCP11bs)
        {
            _model.IsFcpResponse = true;

            if (TLV.GetTLVForTag(CardResponse, ISO7816.TAG_11)?.ValueBool ?? false)
                _model.IsFcpResponse = false;

            _model.ProtocolSCP11bs = false;
        }
        else
            _model.ProtocolSCP11bs = true;

        ButtonProtocol.Text = _model.ProtocolSCP11bs ? Texts.CSP_ProtocolSCP11bs : Texts.CSP_ProtocolSCP11a;
    }

    /// <summary>The card's answer to the page's last command.</summary>
    private CardResponse CardResponse;

    /// <summary>Keeps the card's answer (CardResponse) and shows it in the notification unless it is 9000.</summary>
    private void ShowCardAnswer(CardResponse r)
    {
        CardResponse = r;
        if (!r.Success)
            NotificationView.DisplayNotification("The card answered " + r.SW.ToString("X4"), NotificationType.Fail);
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
        _ = ReadBinaryMap(_model.MapModeStatus, true);
    }

    // User File Commands
    private void ShowTSECFile()
    {
        int TsecFile;

        if (bAutoSelectFirst)
        {
            (TsecFile, bAutoSelectFirst) = (0x1, false);

            SetAuthentificationHandlerInterface();
        }
        else
            TsecFile = _model.SelectedPinIndex < 2 ? 0x1 : _model.MapModeStatus == MapMode.FUSION ? 0x11 : 0x10;

        ContentStackLayout.Remove(TsecStackLayout);

        ContentStackLayout.Remove(MapStackLayout);

        // Both sections are put in just before the file-system section, which keeps the order
        // fixed.
        int index = ContentStackLayout.IndexOf(FileSystemStackLayout);

        if (TsecFile == 0x1)
            ContentStackLayout.Insert(index, TsecStackLayout);
        else
            ContentStackLayout.Insert(index, MapStackLayout);

        DetailTsecName.Focus();

        LoadContainers();
    }

    private void ButtonReadBinaryTSEC_Clicked(object? sender, EventArgs e) => _ = _getCsp();

    private static BaseCSP4ViewModel.ContainerData Row(object? sender) => (BaseCSP4ViewModel.ContainerData)((BindableObject)sender!).BindingContext;

    private void ButtonDeleteTSECFile_Clicked(object? sender, EventArgs e)
    {
        if (_model.SelectedPinIndex < 2)
        {
            FileData = Array.Empty<byte>();
            ShowFileData(FileData);
        }
        else
        {
            this.TsecData = Array.Empty<byte>();

            // Only FUSION and PERSO4 have map data to clear. In UNKNOWN mode only the shown bytes
            // are emptied.
            if (_model.MapModeStatus == MapMode.FUSION)
                this.MapDataFusion = null;
            else

            if (_model.MapModeStatus == MapMode.PERSO4)
                this.MapDataPerso4 = null;

            _model.MapModeStatus = MapMode.FUSION;
        }
    }

    /// <summary>Deletes the container (not when another container is associated with its key); a popup tells the result.</summary>
    private void ButtonDeleteContainer_Clicked(object? sender, EventArgs e)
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
    private void ShowMapFile()
    {
        LoadContainers();

        // Each pass moves the mode one step in the cycle FUSION, PERSO4, UNKNOWN, then back to
        // FUSION. The first pass always starts at FUSION.
        if (bAutoSelectFirst)
        {
            (_model.MapModeStatus, bAutoSelectFirst) = (MapMode.FUSION, false);
        }
        else

        if (_model.MapModeStatus == MapMode.FUSION)
        {
            _model.MapModeStatus = MapMode.PERSO4;
        }
        else

        if (_model.MapModeStatus == MapMode.PERSO4)
        {
            _model.MapModeStatus = MapMode.UNKNOWN;
        }
        else

        if (_model.MapModeStatus == MapMode.UNKNOWN)
        {
            _model.MapModeStatus = MapMode.FUSION;
        }

        PickerMapModeStatus.SelectedIndex = (int)_model.MapModeStatus;
    }

    private void MenuButtonMapFile_Clicked(object? sender, EventArgs e)
    {
        // Moves to the next MapMode value and wraps past the highest one. For example, with values
        // 0 to 2, going from 2 gives (2+1)%3 = 0. This assumes the values run from zero without
        // gaps, because the result is used directly as the picker index.
        PickerMapModeStatus.SelectedIndex =
            (int)(_model.MapModeStatus = (MapMode)(((int)_model.MapModeStatus + 1) % ((int)Enum.GetValues(typeof(MapMode)).Cast<MapMode>().Max() + 1)));
    }

    private void ButtonReadBinary_Clicked(object? sender, EventArgs e)
    {
        _ = ReadBinaryMap(_model.MapModeStatus, true);
    }

    /// <summary>
    /// Reads the map in this mode and shows it: FUSION the map file joined with the TSEC file (key, PIN, algorithm,
    /// certificate), PERSO4 the map file's records alone, UNKNOWN nothing; the free slots too with all.
    /// </summary>
    private Task ReadBinaryMap(MapMode mode, bool all)
    {
        MiniDriverContainerInfo[] Read(bool withTsecFile) => Card?.GetMiniDriverContainers(withTsecFile).Where(c => all || c.Guid != "").ToArray();
        if (mode == MapMode.FUSION)
            MapDataFusion = Read(true);
        else if (mode == MapMode.PERSO4)
            MapDataPerso4 = Read(false);
        else
            ShowMap(null);
        return Task.CompletedTask;
    }

    /// <summary>The map read in FUSION mode, shown in the map list (null: an empty list).</summary>
    private MiniDriverContainerInfo[] MapDataFusion { set => ShowMap(value); }

    /// <summary>The map read in PERSO4 mode, shown in the map list (null: an empty list).</summary>
    private MiniDriverContainerInfo[] MapDataPerso4 { set => ShowMap(value); }

    private void ShowMap(MiniDriverContainerInfo[] slots)
    {
        var map = new BaseCSP4MapFile(Card, _global?.MyVersion, slots ?? Array.Empty<MiniDriverContainerInfo>());
        map.LoadData();
        _model.MapFile = map;
    }

    /// <summary>Clears the list shown (the card keeps its map file; Read shows it again).</summary>
    private void DeleteMapFile_Clicked(object? sender, EventArgs e) => ShowMap(null);

    private void MarkDefault_Clicked(object? sender, EventArgs e)
    {
        ShowCardAnswer(Card.SetDefaultContainer(_model.MyContainer[Row(sender).Index]));
        LoadContainers();
    }

    // File System Commands
    private void ShowFileSystem()
    {
        LoadFileSystem();

        // In command-line mode the state moves one step without the auto-select reset, and
        // FINALIZE stays where it is.
        if (_model.IsCommandLine)
        {
            if (_model.FileSystemStatus == CspFileSystem.INITIALIZE)
                _model.FileSystemStatus = CspFileSystem.APPLICATION;
            else

            if (_model.FileSystemStatus == CspFileSystem.APPLICATION)
                _model.FileSystemStatus = CspFileSystem.MASTER;
            else

            if (_model.FileSystemStatus == CspFileSystem.MASTER)
                _model.FileSystemStatus = CspFileSystem.USER;
            else

            if (_model.FileSystemStatus == CspFileSystem.USER)
                _model.FileSystemStatus = CspFileSystem.FINALIZE;

            bAutoSelectFirst = false;
            return;
        }

        if (bAutoSelectFirst)
        {
            _model.FileSystemStatus = CspFileSystem.INITIALIZE;
            bAutoSelectFirst = false;
        }
        else

        if (_model.FileSystemStatus == CspFileSystem.INITIALIZE)
        {
            _model.FileSystemStatus = CspFileSystem.APPLICATION;
        }
        else

        if (_model.FileSystemStatus == CspFileSystem.APPLICATION)
        {
            _model.FileSystemStatus = CspFileSystem.MASTER;
        }
        else

        if (_model.FileSystemStatus == CspFileSystem.MASTER)
        {
            _model.FileSystemStatus = CspFileSystem.USER;
        }
        else

        if (_model.FileSystemStatus == CspFileSystem.USER)
        {
            _model.FileSystemStatus = CspFileSystem.FINALIZE;
        }
    }

    /// <summary>Lists the files of the card's CSP application.</summary>
    private void LoadFileSystem()
    {
        var fileSystem = new BaseCSP4FileSystem(Card, _global?.MyVersion);
        fileSystem.Refresh();
        _model.FileSystem = fileSystem;
        FileDataLabel.Text = "";
    }

    /// <summary>The ShowFile button steps the file-system state; a file's Show button shows its content (hex).</summary>
    private void ShowFile_Clicked(object? sender, EventArgs e)
    {
        if (((BindableObject)sender!).BindingContext is FileEntry entry)
        {
            Card.SelectFileByID(new byte[] { 0x3F, 0x00 });
            Card.SelectFileByID(Client.DefaultPinHelper.AdfByteArray);
            CardResponse r = Card.SelectFilebyID(entry.MyID);
            if (r.Success && entry.MyTag == "EF") r = Card.readBinaryFile();
            FileData = r.Success ? r.Response : Array.Empty<byte>();
            ShowFileData(FileData);
            return;
        }

        if (_model.FileSystemStatus == CspFileSystem.INITIALIZE)
        {
            _model.FileSystemStatus = CspFileSystem.APPLICATION;
        }
        else if (_model.FileSystemStatus == CspFileSystem.APPLICATION)
        {
            _model.FileSystemStatus = CspFileSystem.MASTER;
        }
        else if (_model.FileSystemStatus == CspFileSystem.MASTER)
        {
            _model.FileSystemStatus = CspFileSystem.USER;
        }
        else if (_model.FileSystemStatus == CspFileSystem.USER)
        {
            _model.FileSystemStatus = CspFileSystem.FINALIZE;
        }
        else if (_model.FileSystemStatus == CspFileSystem.FINALIZE)
        {
            // FINALIZE wraps back to INITIALIZE, so the button cycles through every state.
            _model.FileSystemStatus = CspFileSystem.INITIALIZE;
        }
    }

    private byte[] FileData = Array.Empty<byte>();

    // the TSEC file's bytes of the other version; this version shows the TSEC file as a list, and only the TSEC clear empties them
    private byte[] TsecData = Array.Empty<byte>();

    private void ShowFileData(byte[] data) => FileDataLabel.Text = libPCSC.HelperClass.HexValuesToHexString(data);

    /// <summary>Clears the file data shown and asks whether to delete the file (the answer comes to OnPopupTag).</summary>
    private void ButtonDeleteFile_Clicked(object? sender, EventArgs e)
    {
        FileData = Array.Empty<byte>();
        ShowFileData(FileData);
        _fileDelete((FileEntry)((BindableObject)sender!).BindingContext);
    }

    private void Delete(FileEntry entry) => _model.FileSystem.Delete(entry);

    /// <summary>
    /// The answers of the confirmation popups: "CheckCardCF_Back" shows the card's configuration (E003),
    /// "CSP4FileSystem_Back:&lt;ID&gt;::&lt;Tag&gt;" deletes the file of the CSP application,
    /// "CSP4TSECFileView_Back:&lt;secret id&gt;::&lt;key&gt;" associates the container with the key.
    /// </summary>
    private void OnPopupTag(string tag)
    {
        string[] parts = tag.Split(':');
        if (Card == null)
            return;
        if (tag == "CheckCardCF_Back")
            ShowCardConfig();
        if (parts.Length != 4)
            return;
        if (parts[0] == "CSP4FileSystem_Back")
        {
            Card.SelectFileByID(new byte[] { 0x3F, 0x00 });
            Card.SelectFileByID(Client.DefaultPinHelper.AdfByteArray);
            ShowCardAnswer(Card.deleteFile(parts[1]));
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
        if (Device.Idiom != TargetIdiom.Desktop)
            return;

        ContentStackLayout.Spacing = (Scaled(ContentStackLayoutSpacing));

        if (FrameLayoutGrid is not null)
            (FrameLayoutGrid.ColumnSpacing, FrameLayoutGrid.RowSpacing) = (Scaled(FrameLayoutGridSpacing), Scaled(FrameLayoutGridSpacing));

        // Sections that are not currently in the layout are not rescaled.
        if (ContentStackLayout is not null &&
            ContentStackLayout.IndexOf(PinStackLayout) > -1)
        {
            if (PinInfoStackLayout is not null)
                (PinInfoStackLayout.Spacing) = (Scaled(PinInfoStackLayoutSpacing));
        }

        if (ContentStackLayout is not null &&
            ContentStackLayout.IndexOf(MapStackLayout) > -1)
        {
            if (MapStackLayout is not null)
                (MapStackLayout.Spacing) = (Scaled(MapStackLayoutSpacing));

            if (MapInfoStackLayout is not null)
                (MapInfoStackLayout.Spacing) = (Scaled(MapInfoStackLayoutSpacing));

            if (FullscreenFrameLayoutGrid is not null)
                (FullscreenFrameLayoutGrid.ColumnSpacing, FullscreenFrameLayoutGrid.RowSpacing) = (Scaled(FrameLayoutGridSpacing), Scaled(FullscreenFrameLayoutGridSpacing));
        }
    }
}
