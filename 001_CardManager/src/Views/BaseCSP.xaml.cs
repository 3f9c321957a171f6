using System;
using System.Formats.Asn1;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Win32.SafeHandles;
using SmartCard;
using ASN1;
using CardManager.Classes;
using CardManager.Controls;
using CardManager.Resources.Styles;
using CardManager.Resources.Languages;
using CardManager.Services;
using CardManager.ViewModels;


namespace CardManager.Views
{
    public partial class BaseCSP : BasePage
    {
        public BaseCSPViewModel Model { get; set; }


        /// <summary>
        /// Konstructor
        /// </summary>

#pragma warning disable 8618
        public BaseCSP(IFileSaver fileSaver) : base(fileSaver)
        {
            InitializeComponent();
        }
#pragma warning restore 8618


        /// <summary>
        /// Init
        /// </summary>

        protected void Init() { }


        /// <summary>
        /// Load
        /// </summary>

        protected void Load() { }


        /// <summary>
        /// AfterLoad
        /// </summary>

        protected void AfterLoad() { }

        /// <summary>
        /// Raised by the single-selection submenu. The selection decides which settings section
        /// fills ContentStackLayout.
        /// </summary>
        private void Submenu_Changed(object sender, SelectionChangedEventArgs e) { }
        private void ShowCSPConfig() { }
        private void ButtonPinPad_Clicked(object sender, EventArgs e) { }
        private void ButtonLogging_Clicked(object sender, EventArgs e) { }

        /// <summary>
        /// Cache mode and PIN cache type each have their own handler, so changing one picker leaves
        /// the other setting untouched.
        /// </summary>
        private void PickerCacheMode_Changed(object sender, EventArgs e) { }
        private void PickerPinCacheType_Changed(object sender, EventArgs e) { }
        private void ButtonReset_Clicked(object sender, EventArgs e) { }
        private void ButtonProtocol_Clicked(object sender, EventArgs e) { }

        private void ShowMapFile() { }
        /// <summary>
        /// Attaches the map file actions to the given button. Container create, default and delete
        /// are handled by their own click handlers.
        /// </summary>
        private void AddContextMenuMapFile(Button button) { }
        private void MenuButtonMapFile_Clicked(object sender, EventArgs e) { }
        private void MapFileExtendedView_Toggled(object sender, ToggledEventArgs e) { }

        private void CreateContainer_Clicked(object sender, EventArgs e) { }
        private void MarkDefault_Clicked(object sender, EventArgs e) { }
        private void DeleteContainer_Clicked(object sender, EventArgs e) { }

        private void ShowCert_Clicked(object sender, EventArgs e) { }
        /// <summary>
        /// Personal and machine store actions are kept separate, so a certificate goes only to the
        /// store whose button was clicked.
        /// </summary>
        private void PrivateStore_Clicked(object sender, EventArgs e) { }
        private void MachineStore_Clicked(object sender, EventArgs e) { }
        private void RenewCert_Clicked(object sender, EventArgs e) { }


        /// <summary>
        /// Events
        /// </summary>


        /// <summary>
        /// OnAppearing
        /// </summary>
#pragma warning disable 1998

        protected override async void OnAppearing()
        {

        }
#pragma warning restore 1998

        /// <summary>
        /// OnDisappearing
        /// </summary>

#pragma warning disable 1998
        protected override async void OnDisappearing()
        {

        }
#pragma warning restore 1998

        /// <summary>
        /// OnPageSizeChanged
        /// </summary>

        private void OnPageSizeChanged(object sender, EventArgs e)
        {
        }
    }
}
