using System;
using System.Diagnostics;
using System.IO;
using CardManager.Classes;
using libSmartCard;
using Microsoft.Maui.Controls;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetMscpPopup : BasePopup
    {
        SmartCard myCard;
        bool resetCMAP;

        public SmartCard MyCard
        {
            set
            {
                this.myCard = value;
            }
        }

        public bool ResetCMAP
        {
            set
            {
                this.FindByName<CheckBox>("ResetCmap").IsChecked = value;
                resetCMAP = value;
            }
        }

        public bool ResetTSECMAP
        {
            set
            {
                this.FindByName<CheckBox>("ResetTseCmap").IsChecked = value;
            }
        }

        public bool ResetCACHE
        {
            set
            {
                this.FindByName<CheckBox>("ResetCache").IsChecked = value;
            }
        }

        public bool ResetCARDAPPS
        {
            set
            {
                this.FindByName<CheckBox>("ResetCardApps").IsChecked = value;
            }
        }
        /// <summary>
        /// Each GUID adds a checkbox followed by its label, so child 2*i is the checkbox and 2*i+1
        /// its GUID; the reset loops rely on that pairing (pair 0 is the header of the list).
        /// </summary>
        public String[] DeleteableCSPFiles
        {
            set
            {
                Layout delCSPContainer = this.FindByName<Layout>("DelCSPContainer");
                foreach (String guid in value)
                {
                    delCSPContainer.Children.Add(new CheckBox { IsChecked = false });
                    delCSPContainer.Children.Add(new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#514281"), Text = guid, Margin = 0, VerticalOptions = LayoutOptions.Center });
                }

            }
        }
        /// <summary>
        /// Lists card data that can be reset; the checkboxes are read only when Reset is pressed.
        /// </summary>
        public ResetMscpPopup(SmartCard s)
        {
            InitializeComponent();

            myCard = s;
            BindingContext = this;
        }

        /// <summary>
        /// Generation 4 cards (OS version 4 and later) take the TCOS 4 path, the others the TCOS 3 path.
        /// </summary>
        private void ButtonReset_Clicked(object sender, EventArgs e)
        {
            if (myCard == null)
            {
                return;
            }
            if (myCard.getMajorVersion() >= 4)
            {
                ResetTCOS4();
            }
            else
            {
                ResetTCOS3();
            }
        }
        /// <summary>
        /// Resets the selected card areas, then deletes cached container files for the selected
        /// GUIDs.
        /// </summary>
        private void ResetTCOS3()
        {
            bool reset = false;
            try
            {
                // Checkbox states are read when the button is pressed.
                bool resetCMAP = this.FindByName<CheckBox>("ResetCmap").IsChecked;
                bool resetTSECMAP = this.FindByName<CheckBox>("ResetTseCmap").IsChecked;
                bool resetCache = this.FindByName<CheckBox>("ResetCache").IsChecked;
                bool resetCardApps = this.FindByName<CheckBox>("ResetCardApps").IsChecked;

                CardResponse r = myCard.ResetCardOS(resetCMAP, resetTSECMAP, resetCache, resetCardApps);
                Debug.WriteLine("After CardOS RESET: " + r.ResponseHexString);
                reset = r.Success;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            DeleteCachedContainerFiles();

            // The popup closes with the card's result; the file step only logs its errors.
            Close(reset);
        }

        /// <summary>
        /// TCOS 4 variant: selects the master file application and deletes one file in it, instead
        /// of the separate reset options.
        /// </summary>
        private void ResetTCOS4()
        {
            bool reset = false;
            try
            {
                // The application must be selected first because the delete acts on the currently
                // selected DF.
                CardResponse r = myCard.SelectFileByID(new byte[] { 0x3F, 0x00 });
                if (r.Success) r = myCard.deleteFile("0100");
                Debug.WriteLine("After CardOS RESET: " + r.SW.ToString("X4"));
                reset = r.Success;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            DeleteCachedContainerFiles();
            Close(reset);
        }

        /// <summary>
        /// Deletes the driver's cached files of the containers checked in the list, in every per-card folder.
        /// </summary>
        private void DeleteCachedContainerFiles()
        {
            try
            {
                Layout delCSPContainer = this.FindByName<Layout>("DelCSPContainer");
                // Index 0 is the header pair of the list.
                for (int i = 1; i < (delCSPContainer.Children.Count / 2); i++)
                {
                    CheckBox cb = delCSPContainer.Children[2 * i] as CheckBox;
                    if (cb.IsChecked == false)
                    {
                        continue;
                    }
                    String guid = (delCSPContainer.Children[2 * i + 1] as Label).Text;

                    String dir = Path.Combine(Path.GetTempPath(), "HTHUsers", "data");
                    foreach (DirectoryInfo d in new DirectoryInfo(dir).GetDirectories())
                    {
                        // File.Delete does not throw when the file is absent.
                        File.Delete(Path.Combine(d.FullName, "container.dat"));
                        File.Delete(Path.Combine(d.FullName, "kxc" + guid + ".ini"));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            Close(false);
        }
    }
}
