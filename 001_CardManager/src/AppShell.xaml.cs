using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Core.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using CardManager.Classes;
using CardManager.Controls;
using CardManager.Messages;
using CardManager.Resources.Languages;
using CardManager.Resources.Styles;
using CardManager.Services;
using CardManager.ViewModels;


namespace CardManager
{
    public partial class AppShell : Shell
    {
        public Global GlobalIni { get; set; }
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

        }
#pragma warning restore 8618


        /// <summary>
        /// Init
        /// </summary>

        protected void Init()
        {
        }

        /// <summary>
        /// Update
        /// </summary>

        public void UpdateMenu(bool sortItems = true)
        {
        }


        /// <summary>
        /// ChangeLanguage
        /// </summary>

        public void ChangeLanguage()
        {
        }


        /// <summary>
        /// Events
        /// </summary>

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
        }

        /// <summary>
        /// Runs before every shell route change. Leaving it empty lets all navigation go through
        /// unchanged.
        /// </summary>
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
        }
    }
}
