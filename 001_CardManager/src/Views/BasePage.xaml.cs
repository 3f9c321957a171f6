using CardManager.Classes;
using CommunityToolkit.Maui.Storage;

namespace CardManager.Views;

public partial class BasePage : ContentPage
{
    protected Global _global;
    protected IFileSaver _fileSaver;
    private PageActivityIndicator activityIndicator;

    /// <summary>
    /// Set by the shell when the page is shown and after card events: the page (re)loads from Global.
    /// </summary>
    public Global GlobalIni
    {
        set
        {
            _global = value;
            if (activityIndicator == null && Content != null)
                LoadBaseLayout(Content);
            if (value != null)
                value.CurrentPageActivityIndicator = activityIndicator;
            Load();
            AfterLoad();
        }
    }

    public BasePage()
    {
    }

    public BasePage(IFileSaver fileSaver)
    {
        _fileSaver = fileSaver;
    }

    /// <summary>Builds the page's content; the pages that need it call it from their constructor.</summary>
    protected virtual void Init() { }
    /// <summary>Loads what the page shows from Global (_global); runs whenever the page gets Global.</summary>
    protected virtual void Load() { }
    /// <summary>Runs after Load.</summary>
    protected virtual void AfterLoad() { }

    /// <summary>Puts the page's busy bar (Global.CurrentPageActivityIndicator) above its content.</summary>
    protected void LoadBaseLayout(View view)
    {
        var bar = new BoxView { HeightRequest = 4, IsVisible = false, HorizontalOptions = LayoutOptions.Start, Color = Colors.DodgerBlue };
        activityIndicator = new PageActivityIndicator { UiElement = bar };
        var grid = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        Content = null;
        grid.Add(bar, 0, 0);
        grid.Add(view, 0, 1);
        Content = grid;
    }

    /// <summary>Header title of the page.</summary>
    public string DetailTitle { set => Title = value; }

    /// <summary>Binds the Text of each Label and Button whose StyleId names a resource key to that resource
    /// (x:Name sets StyleId too: names that are no key are skipped).</summary>
    protected void BindText()
    {
        foreach (var element in this.GetVisualTreeDescendants().OfType<View>().Where(v => !string.IsNullOrEmpty(v.StyleId) && HasText(v.StyleId)))
        {
            var binding = new Binding($"[{element.StyleId}]", source: LocalizationResourceManager.Instance);
            if (element is Label) element.SetBinding(Label.TextProperty, binding);
            else if (element is Button) element.SetBinding(Button.TextProperty, binding);
        }
    }

    private static bool HasText(string key)
    {
        try { return LocalizationResourceManager.Instance[key] != null; }
        catch (System.Resources.MissingManifestResourceException) { return false; }
    }

    #region Layout values (design size 1280 x 800, see Scaled)
    protected const double DesignWidth = 1280;
    protected static readonly Thickness ReadersGridMarginWeb = new(20, 10);
    protected static readonly Thickness PaddingWeb = new(20);
    protected static readonly Thickness PaddingMobilPortrait = new(10);
    protected static readonly Thickness PaddingMobilLandscape = new(20, 10);
    protected const double WidthRequest_10000 = 1;
    protected const double ReadersThirdRowHeight = 120;
    protected const double ReadersChildStackLayoutSpacing = 10;
    protected const double ContentGridRowSpacingWeb = 10, ContentGridColumnSpacingWeb = 10;
    protected static readonly Color DeleteButtonTextColorWeb = Colors.Red, DeleteButtonTextColor = Colors.DarkRed;
    protected const string PathDelimiter = "/";
    protected const double DetailFileNameStackLayoutSpacing = 5, DetailFileLengthStackLayoutSpacing = 5,
        DetailFileAttributesStackLayoutSpacing = 5, DetailFileSelectedStackLayoutSpacing = 5;
    protected const double ContentStackLayoutSpacingWeb = 10, ContentStackLayoutSpacing = 5, SharedDetailMapNameScale = 1,
        FrameLayoutGridSpacing = 10, FullscreenFrameLayoutGridSpacing = 10, PinInfoStackLayoutSpacing = 5,
        MapStackLayoutSpacing = 5, MapInfoStackLayoutSpacing = 5;
    #endregion

    /// <summary>A design value scaled by the page's width against the design width (1 before the first layout).</summary>
    protected double Scaled(double value) => Width > 0 ? value * Width / DesignWidth : value;

    protected Thickness Scaled(Thickness t) => new(Scaled(t.Left), Scaled(t.Top), Scaled(t.Right), Scaled(t.Bottom));
}
