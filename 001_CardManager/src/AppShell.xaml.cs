using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;


namespace CardManager
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Global settings used when the menu is built.
        /// </summary>
        public Global GlobalIni { get; set; }
        /// <summary>
        /// View model behind the shell's menu.
        /// </summary>
        public AppShellViewModel Model { get; set; }


        /// <summary>
        /// Konstructor
        /// </summary>

#pragma warning disable 8618
        public AppShell()
        {
            // InitializeComponent must run first so the flyout items declared in the XAML exist
            // before the shell is configured.
            InitializeComponent();

            #pragma warning disable 612, 618
            // The back button is hidden on the shell itself, so pages under it show no back button
            // by default.
            BackButtonBehavior backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.IsVisible = false;
            Shell.SetBackButtonBehavior(this, backButtonBehavior);
            #pragma warning restore 612, 618

            Init();
        }
#pragma warning restore 8618


        /// <summary>
        /// Sets up the shell after construction.
        /// </summary>

        protected void Init()
        {
            Model = new AppShellViewModel
            {
                AppName = typeof(AppShell).Assembly.GetName().Name,
                AppVersion = BuildInfo.Version,
                FlyoutMode = Global.AppGlobalSettings.LockMenu ? FlyoutBehavior.Locked : FlyoutBehavior.Flyout
            };
            BindingContext = Model;
            GlobalIni = Global.Instance;
            UpdateMenu();
            ChangeLanguage();
        }

        /// <summary>
        /// Rebuilds the flyout menu. Pass false to keep the current item order, for example after a
        /// change that should not reorder it.
        /// </summary>
        /// <remarks>An item is shown when its page is in the app (it has a ShellContent); sorting puts the shown items first.
        /// PersonalItem and SupportHelperItem have no page and stay hidden.</remarks>
        public void UpdateMenu(bool sortItems = true)
        {
            Model.IsVisibleHome = HomeItem.Items.Count > 0;
            Model.IsVisibleSettings = SettingsItem.Items.Count > 0;
            Model.IsVisiblePinHandling = PinHandlingItem.Items.Count > 0;
            Model.IsVisibleSmartApdu = SmartAPDUItem.Items.Count > 0;
            Model.IsVisibleFileBrowser = FileBrowserItem.Items.Count > 0;
            Model.IsVisiblePKCS15 = PKCS15Item.Items.Count > 0;
            Model.IsVisibleBaseCSP = BaseCSPItem.Items.Count > 0;
            Model.IsVisibleBaseCSP4 = BaseCSP4Item.Items.Count > 0;
            if (!sortItems) return;
            var sorted = Items.OrderBy(i => i.FlyoutItemIsVisible ? 0 : 1).ToList();
            if (sorted.SequenceEqual(Items)) return;
            foreach (var item in sorted) { Items.Remove(item); Items.Add(item); }
        }


        /// <summary>
        /// Reloads menu texts after a change of UI language.
        /// </summary>
        /// <remarks>The text of an item is the resource "Menu_" + its route; without such a resource the title stays.</remarks>
        public void ChangeLanguage()
        {
            foreach (var item in Items)
            {
                try
                {
                    if (LocalizationResourceManager.Instance["Menu_" + item.Route] is string title) item.Title = title;
                }
                catch (System.Resources.MissingManifestResourceException) { }
            }
        }


        /// <summary>
        /// Runs after each shell navigation finishes.
        /// </summary>
        /// <remarks>The page shown gets the Global; the route is kept for the card events (Global.OnReaderChange).</remarks>
        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);
            Client.Instance.CurrentPathOnPage = args.Current?.Location.OriginalString;
            if (CurrentPage is BasePage page)
                page.GlobalIni = GlobalIni;
        }

        /// <summary>
        /// Runs before every shell route change. Leaving it empty lets all navigation go through
        /// unchanged, so a route change can be checked or cancelled here.
        /// </summary>
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
        }
    }
}
