/*
 * Lists the card readers and lets the user pick one, through MainPageViewModel. Load runs each
 * time the page receives Global: it styles the desktop layout, passes Global on, scans the readers
 * and calls ReInit. ReInit selects the reader Global works on while the selection handler is
 * detached, so only a user's pick reaches ChangeReader. The reload button scans on a background
 * thread and dispatches ReInit back to the UI thread.
 */
using CardManager.ViewModels;
using libSmartCard.UI;

namespace CardManager.Views;

public partial class MainPage : BasePage
{
    private MainPageViewModel _model;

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

    protected override void Init()
    {
        new CardManagerDesktopBrowserText();

        InitializeComponent();

        Model = new MainPageViewModel();
    }

    protected override void Load()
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
            if (DeviceInfo.Platform == DevicePlatform.Android && BrowserTextHistory.Source is UrlWebViewSource source)
                source.Url += "mobile/";
        }
        _model.GlobalIni = _global;
        _model.LoadReaders();
        ReInit();
    }

    /// <summary>
    /// After a reader scan: shows the background picture when there is no reader, selects the reader Global works on
    /// and shows the card in it; only a pick in the list changes the reader.
    /// </summary>
    public void ReInit()
    {
        // Detached while the code sets the selection, so that doing so does not reach
        // SelectedReader_Changed and switch the reader.
        ReadersCollectionView.SelectionChanged -= SelectedReader_Changed;

        BackgroundClip.IsVisible = _model.Readers.Count == 0;

        // Null when no reader carries the name Global works on, which clears the list's selection.
        _model.SelectedReader = _model.Readers.FirstOrDefault(r => r.ReaderName == _global.CurrentReader);
        ReadersCollectionView.SelectedItem = _model.SelectedReader;
        _model.UpdateCardInfo();

        ReadersCollectionView.SelectionChanged += SelectedReader_Changed;
    }

    private void ReloadMain_Clicked(object? sender, EventArgs e)
    {
        // The scan runs off the UI thread; ReInit touches views, so it is dispatched back.
        _ = Task.Run(() =>
        {
            _model.LoadReaders();
            Dispatcher.Dispatch(ReInit);
        });
    }

    private void SelectedReader_Changed(object? sender, SelectionChangedEventArgs e)
    {
        // Picking a reader works on every idiom (Mac Catalyst may report Tablet).
        if (ReadersCollectionView.SelectedItem is not ReaderListItem reader)
            return;

        // Detached during ChangeReader so that any selection change made meanwhile does not
        // re-enter this handler.
        ReadersCollectionView.SelectionChanged -= SelectedReader_Changed;

        _model.SelectedReader = reader;
        _model.ChangeReader();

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

        // All three columns get the same scaled star weight, so they keep equal widths; only their
        // ratio matters to star sizing.
        ReadersFirstColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        ReadersSecondColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        ReadersThirdColumn.Width =
            new GridLength(Scaled(WidthRequest_10000), GridUnitType.Star);

        // The third row's fixed height of 120 grows with the page: at a width of 1920 it becomes
        // 180.
        ReadersThirdRow.Height =
            new GridLength(Scaled(ReadersThirdRowHeight), GridUnitType.Absolute);

            ReadersChildFrame.Padding = Scaled(PaddingWeb);

        ReadersChildStackLayout.Spacing =
            Scaled(ReadersChildStackLayoutSpacing);
    }
}
