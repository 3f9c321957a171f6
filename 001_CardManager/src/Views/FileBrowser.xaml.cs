using CardManager.Constants;
using CardManager.ViewModels;
using CardManager.Pages.Frames;
using CommunityToolkit.Maui.Storage;


namespace CardManager.Views;

public partial class FileBrowser : BasePage
{
    public FileBrowserViewModel Model
    {
        set
        {
            this.BindingContext = _model = value;
            // The saver is handed over on every model swap, because a new view model does not have
            // it.
            _model.FileSaver = _fileSaver;
        }
    }

    public FileBrowser(IFileSaver fileSaver)
    {
        _fileSaver = fileSaver;
        Init();
        // Init creates the model before the saver is set, so the saver is assigned again here.
        _model.FileSaver = _fileSaver;
    }

    protected void Init()
    {
        InitializeComponent();

        BindingContext = Model = new FileBrowserViewModel();
        _model.FileSaver = _fileSaver;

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

        _model.DirectoryLoad += () =>
        {
            // New-folder and new-file appear only at the drive root or in a directory that has no
            // subdirectories. Delete and the detail frame appear in exactly the opposite case.
            NewFolder.IsVisible =
            NewFile.IsVisible = _model.CurrentPath == Path.GetPathRoot(_model.CurrentPath) || !_model.Nodes.Any(node => node.IsDirectory);

            Delete.IsVisible = !NewFolder.IsVisible;

            // The path is given a trailing delimiter so it matches directory node paths in the
            // lookup below.
            if (!_model.CurrentPath.EndsWith(PathDelimiter))
                _model.CurrentPath += PathDelimiter;

            DetailFrame.IsVisible = !NewFolder.IsVisible;

            // The last directory node that matches the current path is selected. If none matches,
            // the first node is used, which is null when the list is empty.
            Nodes.SelectedItem =
            _model.Nodes.LastOrDefault(e => e.IsDirectory && e.Path == _model.CurrentPath) ??
            _model.Nodes.FirstOrDefault()!;
        };
    }

    protected void Load()
    {
        
    }

    protected void AfterLoad()
    {
        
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
        // The pattern match already rejects null, so model is never null after it.
        if (Nodes.SelectedItem is not CspFileDataModel model)
            return;

        if (model is not null)
            _model.DirectoryCommand.Execute(model.Path);

        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void File_Clicked(object? sender, EventArgs e)
    {
        var model = Nodes.SelectedItem as CspFileDataModel;
        _model.FileCommand.Execute(model);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void Details_Clicked(object? sender, EventArgs e)
    {
        _model.FileDetailsCommand.Execute(null);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void Delete_Clicked(object? sender, EventArgs e)
    {
        _model.DeleteCommand.Execute(null);
        Nodes.BackgroundColor = Colors.LightGray;
    }

    private void UpdateItems()
	{
        if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            StackLayoutRow.IsVisible = false;
            NodesGrid.Margin =
            TapGestureRecognizer.Margin =
            TapGestureRecognizer2.Margin = Device.Idiom == TargetIdiom.Desktop ? PaddingWeb : PaddingMobilPortrait;
            ButtonStackLayout.HeightRequest = 44;
            ButtonStackLayout.Orientation = StackOrientation.Horizontal;
            SelectFrame.Grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
        }
            
        else
        {

            // Both branches build the same template for now.
            Nodes.ItemTemplate =
                Device.Idiom == TargetIdiom.Desktop ?
                    new DataTemplate(() => new CspFileFrameView()) :
                    new DataTemplate(() => new CspFileFrameView());

            StackLayoutRow.IsVisible = true;
            NodesGrid.Margin =
            TapGestureRecognizer.Margin =
            TapGestureRecognizer2.Margin = Device.Idiom == TargetIdiom.Desktop ? PaddingWeb : PaddingMobilLandscape;
            ButtonStackLayout.HeightRequest = 88;
            ButtonStackLayout.Orientation = StackOrientation.Vertical;

            SelectFrame.Grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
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
