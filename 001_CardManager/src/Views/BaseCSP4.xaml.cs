using CardManager.Classes;
using CardManager.Communication;
using CardManager.Constants;
using CardManager.Controls;
using CardManager.Resources;
using CardManager.Structures.GP211;
using CardManager.Structures.TLV;
using CardManager.ViewModels;
using CommunityToolkit.Maui.Storage;

namespace CardManager.Views;

public partial class BaseCSP4 : BasePage
{
    /// <summary>
    /// Submenu_Changed loops while this flag is true, so each Show* method it reaches must clear it
    /// or the loop never ends. It starts true so the first visit to a submenu picks that view's
    /// first option.
    /// </summary>
    bool bAutoSelectFirst = true;

    /// <summary>
    /// Restores saved settings into the new view model. Properties in the exclude list are never
    /// restored because they describe the current selection or a PIN, not a preference.
    /// </summary>
    public BaseCSP4ViewModel Model
    {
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

    public BaseCSP4(IFileSaver fileSaver)
    {
        _fileSaver = fileSaver;
        // The file saver is assigned before Init, which builds the page and its view model.
        Init();
    }

    protected void Init()
    {
        InitializeComponent();
        // The handler is removed when the collection view unloads, so the page is not kept alive
        // by its own subscription.
        SubmenuCollectionView.SelectionChanged += Submenu_Changed;
        SubmenuCollectionView.Unloaded += (s, e) =>
        {
            SubmenuCollectionView.SelectionChanged -= Submenu_Changed;
        };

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

        // These delegates are assigned before the view model is created, so handlers that run
        // during binding can already call them.
        _getCsp = GetCspDataAsync;
        _showResult = ShowResultAsync; 
        _fileDelete = Delete;

        // Going through the Model setter also restores the saved settings and sets BindingContext.
        BindingContext = Model = new BaseCSP4ViewModel();
    }

    protected void Load()
    {
        PcscReaders.Load();
    }

    protected void AfterLoad()
    {
        // The named-pipe reader only follows PC/SC status changes on Windows. It is referenced
        // only by the event subscription.
        if (OperatingSystem.IsWindows())
        {
            var PipeReaders = new NamedPipeReaders();

            PcscReaders.PcscStatusChanged += PipeReaders.PcscStatusChangedEventHandler;
        }
    }

    private void Submenu_Changed(object? sender, SelectionChangedEventArgs e)
    {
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

        // On a PC/SC reader, opening any submenu other than 6 and below 8 re-arms auto-select, so
        // its first option is chosen again.
        if (_model.IsPcscReader && (_model.SelectedSubmenuIndex != 6) && (_model.SelectedSubmenuIndex < 8))
            bAutoSelectFirst = true;

        // Each Show* method clears bAutoSelectFirst on its first pass. ShowCSPConfig returns right
        // after that, so the loop runs it a second time to build the layout. Indexes outside 1 to
        // 4 clear the flag to end the loop.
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
            // On the auto-select pass this only moves the PIN index forward. The layout is rebuilt
            // on the next pass of the loop in Submenu_Changed.
            _model.SelectedPinIndex++;

            bAutoSelectFirst = false;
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

        bool isAllSitting, isSitting;

        // isAllSitting is true when either flag is off, and isSitting only when both are off. Each
        // frame below is shown for one combination of CachePIN and IsSecureMessaging.
        isAllSitting =
            (_model.CachePIN == false) ||
            (_model.IsSecureMessaging == false);

        isSitting =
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

        SecureChannelFrame.IsVisible = !isAllSitting;

        if (!_model.IsCommandLine)
        {
            LoggingFrame.IsVisible =
                (_model.CachePIN == false) &&
                (_model.IsSecureMessaging == false);
        }

        // In command-line mode, or whenever either flag is off, these frames are hidden. This
        // overrides the logging visibility set just above.
        if ((_model.IsCommandLine) || (isAllSitting))
        {
            LoggingFrame.IsVisible = false;
            TcosCacheFrame.IsVisible = false;
            KeyGenFrame.IsVisible = false;
            ResetFrame.IsVisible = false;
        }
        else
        {
            TcosCacheFrame.IsVisible = isSitting;
            KeyGenFrame.IsVisible = isSitting;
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
    }

    private void ButtonPinPad_Clicked(object? sender, EventArgs e)
    {
        _ = PinHandling(_showResult, true, false);
    }

    private void ButtonLogging_Clicked(object? sender, EventArgs e)
    {
        // While single commands are disabled, logging cannot be toggled.
        if (_global.DisableSingleCommands)
            return;

        _model.Logging = !_model.Logging;

        ButtonLogging.Text = _model.Logging ? Texts.CSP_Logging : Texts.CSP_LogData;
    }

    private void ButtonTcosCache_Clicked(object? sender, EventArgs e)
    {
        PickerCacheMode.IsVisible =
            !PickerCacheMode.IsVisible;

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

    private void ButtonKeyGen_Clicked(object? sender, EventArgs e)
    {
        _model.KeyGenExecute = !_model.KeyGenExecute;

        ButtonKeyGen.Text = _model.KeyGenExecute ? Texts.CSP_KeyGen4 : Texts.CSP_KeyGen3;
    }

    private void PickerPinCacheType_Changed(object? sender, EventArgs e)
    {
        PinHandling(_showResult, false, false);
    }

    private async void ButtonReset_Clicked(object? sender, EventArgs e)
    {
        // Reset only runs for CSP 4. The proxy is assumed to be set in that case.
        if (_model.CardCsp == 0x4)
            await _csp4Proxy!.Reset();
    }

    private void ButtonInitMSCP_Clicked(object? sender, EventArgs e)
    {
        InitializeMSmartCardProfile();
    }

    private void ButtonProtocol_Clicked(object? sender, EventArgs e)
    {
        // Leaving SCP11bs turns FCP responses on, unless the card's response has tag 11 set to
        // true.
        if (_model.ProtocolSCP11bs)
        {
            _model.IsFcpResponse = true;

            if (Convert.ToBoolean(TLV.GetTLVForTag(CardResponse, ISO7816.TAG_11)?.ValueBool ?? false))
                _model.IsFcpResponse = false;

            _model.ProtocolSCP11bs = false;
        }

        ButtonProtocol.Text = _model.ProtocolSCP11bs ? Texts.CSP_ProtocolSCP11bs : Texts.CSP_ProtocolSCP11a;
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
    }

    private void ButtonReadBinaryTSEC_Clicked(object? sender, EventArgs e)
    {
        if (_model.SelectedPinIndex < 2)
            _ = ReadBinaryFile(1, 0, 0, 0, ReadFile.TSEC) ;
        else
            _ = ReadBinaryMap(_model.MapModeStatus, true) ;
    }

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

            ShowFileData(this.TsecData);
        }
    }

    private void PickerAssociatedKey_Changed(object? sender, EventArgs e)
    {
        if (bIsLoading)
            return;

        // Re-inserting the TSEC section refreshes it. SelectedCaCertificatesIndex must be a valid
        // index into CaCertificatesList.
        if ((_model.SelectedPinIndex < 2) && (_model.CardCsp == 0x4))
        {
            ContentStackLayout.Remove(TsecStackLayout);

            int index = ContentStackLayout.IndexOf(FileSystemStackLayout);

            ContentStackLayout.Insert(index, TsecStackLayout);

            DetailTsecName.Text =
                _model.CaCertificatesList[_model.SelectedCaCertificatesIndex].Title;
        }
        else if (_model.SelectedPinIndex == 2)
        {
            // ShowsNewMapIndex 2 means only the single FUSION map is being shown, so only that one
            // is cleared. Otherwise the whole FUSION set is cleared.
            if (_model.MapModeStatus == MapMode.FUSION)
            {
                if (_model.ShowsNewMapIndex == 2)
                    MapDataFusion = null;
                else
                    MapDataFusionAll = null;
            }
            else
                MapDataPerso4 = null;

            _model.ShowsNewMapIndex = 0;

            TsecData = Array.Empty<byte>();

            ShowFileData(TsecData);
        }
    }

    // Map File Commands
    private void ShowMapFile()
    {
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

    private void DeleteMapFile_Clicked(object? sender, EventArgs e)
    {
        _model.ShowsNewMapIndex = 0;

        if (_model.MapModeStatus == MapMode.FUSION)
        {
            MapDataFusionAll = null;
            MapDataFusion = null;
        }

        if (_model.MapModeStatus == MapMode.PERSO4)
        {
            MapDataPerso4 = null;
            MapDataPerso4V2 = null;
        }

        if (_model.MapModeStatus != MapMode.UNKNOWN)
            ShowFileData(TsecData = Array.Empty<byte>());
    }

    private void MarkDefault_Clicked(object? sender, EventArgs e)
    {
        SetSelectedInterfaceIndexByName(_model.StandardInterface);

        // Restoring the default interface always happens. The data is only reloaded when a submenu
        // and a PIN index are both selected.
        if (_model.SelectedSubmenuIndex < 1)
            return;

        if (_model.SelectedPinIndex < 1)
            return;

        if (_model.SelectedSubmenuIndex > 0)
            SubmenuCollectionView.SelectedItem =
                _model.CspMenu[1];
        else
            return;

        // For CSP 4 the OpenPGP data is read instead of CSP data.
        if (_model.CardCsp == 0x4)
            GetOpenPgpDataAsync();
        else
            _ = GetCspDataAsync();
    }

    // File System Commands
    private void ShowFileSystem()
    {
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

    private void ShowFile_Clicked(object? sender, EventArgs e)
    {
        if (_model.FileSystemStatus == CspFileSystem.INITIALIZE)
        {
            _model.FileSystemStatus = CspFileSystem.APPLICATION;
            // Only the step from INITIALIZE to APPLICATION runs the browser asynchronously. From
            // MASTER onward it runs synchronously.
            FileBrowserProxy!.AsyncMode = true;
        }
        else if (_model.FileSystemStatus == CspFileSystem.APPLICATION)
        {
            _model.FileSystemStatus = CspFileSystem.MASTER;
            FileBrowserProxy!.AsyncMode = false;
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

    private void ButtonDeleteFile_Clicked(object? sender, EventArgs e)
    {
        FileData = Array.Empty<byte>();
        ShowFileData(FileData);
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
