/*
 * Shows the card's file tree in the Nodes list and passes each button click on to
 * FileBrowserViewModel. Init creates the view model and subscribes to its DirectoryLoad event,
 * whose handler sets which buttons show and which entry is selected after every listing. Load runs
 * each time BasePage's GlobalIni setter receives Global: it hands Global to the view model and
 * lists the MF. The click handlers act on Nodes.SelectedItem and then set the list background to
 * light gray. On desktop, size changes rescale margins and spacings by the page width.
 */
using CardManager.Classes;
using CardManager.ViewModels;
using CommunityToolkit.Maui.Storage;


namespace CardManager.Views;

public partial class FileBrowser : BasePage
{
    private FileBrowserViewModel _model;

    public FileBrowserViewModel Model
    {
        set
        {
            this.BindingContext = _model = value;
            // _fileSaver is already set when this runs from the constructor: base(fileSaver)
            // stores it before Init assigns Model, so the view model receives it.
            _model.FileSaver = _fileSaver;
        }
    }

    public FileBrowser(IFileSaver fileSaver) : base(fileSaver)
    {
        Init();
    }

    protected override void Init()
    {
        InitializeComponent();

        Model = new FileBrowserViewModel();

        if (Device.Idiom == TargetIdiom.Desktop)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            ContentGrid.Margin = PaddingWeb;
            (ContentGrid.RowSpacing, ContentGrid.ColumnSpacing) = (ContentGridRowSpacingWeb, ContentGridColumnSpacingWeb);
            FileContent.BorderColor = Colors.LightYellow;
            FileFrame.BorderColor = Colors.DodgerBlue;
            Delete.TextColor = DeleteButtonTextColorWeb;
            Nodes.BackgroundColor = Colors.LightGray;
        }
        else
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            Delete.TextColor = DeleteButtonTextColor;
        }

        // The view model raises DirectoryLoad after it lists a folder; this handler fits the
        // buttons and the selection to the new list.
        _model.DirectoryLoad += () =>
        {
            // A DF of the card holds DFs and EFs alike: new-folder and new-file are always offered;
            // delete and the detail frame appear when the folder shows a file or folder.
            NewFolder.IsVisible =
            NewFile.IsVisible = true;

            // The '..' entry alone does not count: a folder listing only '..' hides Delete and,
            // with it, the detail frame.
            Delete.IsVisible = _model.MyNodes.Any(node => node.Name != "..");

            DetailFrame.IsVisible = Delete.IsVisible;

            // Selects the last DF entry whose tooltip equals the current directory, else the first
            // entry; with an empty list the selection becomes null.
            Nodes.SelectedItem =
            _model.MyNodes.LastOrDefault(e => e.Tag == "DF" && e.Tooltip == _model.CurrentDir) ??
            _model.MyNodes.FirstOrDefault()!;
        };
    }

    /// <summary>Lists the MF of the card Global holds.</summary>
    protected override void Load()
    {
        _model.GlobalIni = _global;
        _model.ListMF();
    }

    private void NewFolder_Clicked(object? sender, EventArgs e)
    {
        _model.Add();
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void NewFile_Clicked(object? sender, EventArgs e)
    {
        _model.Add(true);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void Folder_Clicked(object? sender, EventArgs e)
    {
        // Only a selected entry tagged DF is opened; a file or no selection does nothing.
        if (Nodes.SelectedItem is not FileBrowserItem { Tag: "DF" } model)
            return;

        _model.ListSubDir(model.Name);

        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void File_Clicked(object? sender, EventArgs e)
    {
        // No selection, or a selection that is not a FileBrowserItem, gives null, which is passed
        // to the command as it is.
        var model = Nodes.SelectedItem as FileBrowserItem;
        _model.FileCommand.Execute(model);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void Details_Clicked(object? sender, EventArgs e)
    {
        _model.FileDetailsCommand.Execute(Nodes.SelectedItem);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void Delete_Clicked(object? sender, EventArgs e)
    {
        _model.DeleteCommand.Execute(Nodes.SelectedItem);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void UpdateItems()
	{
        // Portrait puts the buttons in one horizontal row 44 high and sizes SelectFrame's first
        // row to its content; landscape stacks them vertically, 88 high, and lets that row take
        // the remaining space.
        if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            StackLayoutRow.IsVisible = false;
            NodesGrid.Margin =
            TapGestureRecognizer.Margin =
            TapGestureRecognizer2.Margin = Device.Idiom == TargetIdiom.Desktop ? PaddingWeb : PaddingMobilPortrait;
            ButtonStackLayout.HeightRequest = 44;
            ButtonStackLayout.Orientation = StackOrientation.Horizontal;
            SelectFrame.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
        }
            
        else
        {
            StackLayoutRow.IsVisible = true;
            NodesGrid.Margin =
            TapGestureRecognizer.Margin =
            TapGestureRecognizer2.Margin = Device.Idiom == TargetIdiom.Desktop ? PaddingWeb : PaddingMobilLandscape;
            ButtonStackLayout.HeightRequest = 88;
            ButtonStackLayout.Orientation = StackOrientation.Vertical;

            SelectFrame.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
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

        // Each side is scaled by page width over 1280: at a width of 640 the 20-unit padding
        // becomes 10.
        ContentPage.Margin =
            new Thickness(Scaled(PaddingWeb.Left), Scaled(PaddingWeb.Top), Scaled(PaddingWeb.Right), Scaled(PaddingWeb.Bottom));

        if (DetailFileNameStackLayout is not null)
            DetailFileNameStackLayout.Spacing = Scaled(DetailFileNameStackLayoutSpacing);

        if (DetailFileLengthStackLayout is not null)
            DetailFileLengthStackLayout.Spacing = Scaled(DetailFileLengthStackLayoutSpacing);

        if (DetailFileAttributesStackLayout is not null)
            DetailFileAttributesStackLayout.Spacing = Scaled(DetailFileAttributesStackLayoutSpacing);

        if (DetailFileSelectedStackLayout is not null)
            DetailFileSelectedStackLayout.Spacing = Scaled(DetailFileSelectedStackLayoutSpacing);
    }
}
