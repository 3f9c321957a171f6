using CardManager.Classes;
using CardManager.ViewModels;

namespace CardManager.Views;

public partial class MainPage : BasePage
{
    public MainPageViewModel Model
    {
        set
        {
            this.BindingContext = _model = value;
        }
    }

    public MainPage()
    {
        Init();
    }

    protected void Init()
    {
        new CardManagerDesktopBrowserText();

        InitializeComponent();

        BindingContext = Model = new MainPageViewModel();
    }

    protected void Load()
    {
        if (Device.Idiom == TargetIdiom.Desktop)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            ReadersGrid.Margin = ReadersGridMarginWeb;
            ReadersGrid.BackgroundColor = Colors.LightBlue;
            ReadersChildFrame.Padding = PaddingWeb;
            ReadersChildFrame.BorderColor = Colors.DodgerBlue;
        }
        else
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
                BrowserTextHistory.Source += "mobile/";
        }
    }

    public void ReInit()
    {
        ReadersCollectionView.SelectionChanged -= SelectedReader_Changed;

        BackgroundClip.IsVisible = _model.ReadersListOriginal!.Count == 0;

        _model.IsReload = false;

        _model.DefaultReader = _model.SelectedReader = _model.ReadersListOriginal.FirstOrDefault() ?? "";

#if WINDOWS
        if (PcscReaders.LastReaders != null)
        {
            PcscReaders.LastReaders.ForEach(reader =>
            {
                var i = PcscReaders.Readers.IndexOf(reader);

                if ((i > -1) && (_model.CspReadersList[i].Type == CspReadersModel.Icon_NFC))
                    _model.CspReadersList[i].Type = CspReadersModel.Icon_RFID;

                if ((i == -1) && PcscReaders.Readers.Any(r => !r.StartsWith(OmnikeyBug.ReaderName)))
                    _model.CspReadersList.Add(new CspReadersModel()
                    {
                        Type = CspReadersModel.Icon_NFC,
                        Name = reader
                    });
            });
        }
#endif

        ReadersCollectionView.SelectionChanged += SelectedReader_Changed;
    }

    private void ReloadMain_Clicked(object? sender, EventArgs e)
    {
        _model.IsReload = true;
        _ = Task.Run(() => _getReaders());
    }

    private void SelectedReader_Changed(object? sender, SelectionChangedEventArgs e)
    {
        if (Device.Idiom != TargetIdiom.Desktop)
            return;

        ReadersCollectionView.SelectionChanged -= SelectedReader_Changed;

        _global.DesiredReader = PcscReaders.SelectedReader =
            ((CspReadersModel)ReadersCollectionView.SelectedItem).Name ?? "";

        ReadersCollectionView.SelectionChanged += SelectedReader_Changed;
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

        ReadersGrid.Margin =
            Scaled(ReadersGridMarginWeb);

        ReadersFirstColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        ReadersSecondColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        ReadersThirdColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        ReadersThirdRow.Height =
            new GridLength(Scaled(ReadersThirdRowHeight), GridUnitType.Absolute);

            ReadersChildFrame.Padding = Scaled(PaddingWeb);

        ReadersChildStackLayout.Spacing =
            Scaled(ReadersChildStackLayoutSpacing);
    }
}
