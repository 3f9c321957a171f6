using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using AppCultureLanguage;
using Microsoft.Extensions.Logging;
using CardManager.Classes;
using libASN1;
using libASN1AlgorithmIdentifier;
using libSmartCard;
using libSmartCard.PKCS11;
using libSmartCard.TCOSCardApp;
using libSmartCard.Utility;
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
        /// its GUID; the reset loops rely on that pairing.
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

            Instance = this;

            myCard = s;
            ModalPinPopup = this;
            BindingContext = this;

            CultureItem.ActualCultureChanged += CultureLanguageChanged;
        }

        /// <summary>
        /// Only TCOSCard instances are handled; for any other card type the button does nothing and
        /// the popup stays open.
        /// </summary>
        private void ButtonReset_Clicked(object sender, EventArgs e)
        {
            if (myCard is TCOSCard)
            {
                TCOSCard tc = (TCOSCard)myCard;

                if (tc.SC4)
                {
                    ResetTCOS4();
                }
                else
                {
                    ResetTCOS3();
                }
            }

            // The waiting caller is released only after the reset has run.
            AutoResetEvent.Set();
        }
        /// <summary>
        /// Resets the selected card areas, then deletes cached container files for the selected
        /// GUIDs.
        /// </summary>
        private void ResetTCOS3()
        {

            if (myCard == null)
            {
                return;
            }

            try
            {
                Logger.LogInformation("reader is: " + myCard.Reader);
                // Connects shared over T=1 so the card stays reachable by other applications
                // during the reset.
                myCard.Connect(null, SmartCard.Connect_Shared, SmartCard.Connect_T1);

                // Checkbox states are read after connecting; the cast assumes IsChecked is never
                // null.
                bool resetCMAP = (bool)this.FindByName<CheckBox>("ResetCmap").IsChecked;
                bool resetTSECMAP = (bool)this.FindByName<CheckBox>("ResetTseCmap").IsChecked;
                bool resetCache = (bool)this.FindByName<CheckBox>("ResetCache").IsChecked;
                bool resetCardApps = (bool)this.FindByName<CheckBox>("ResetCardApps").IsChecked;

                Logger.LogInformation(myCard.Dump());

                TCOSCard tc = (TCOSCard)myCard;

                tc.ResetCardOS(resetCMAP, resetTSECMAP, resetCache,
                    resetCardApps, new byte[10]);
                ResetCmapRootTCOS3();

                // Disconnect leaves the card as it is, and the SmartCard object is then disposed,
                // so it cannot be reused after this popup.
                myCard.Disconnect(SmartCard.Disposition_Leave);
                myCard.Dispose();
                Logger.LogInformation("After CardOS RESET");
            }
            catch (Exception ex)
            {
                Logger.LogInformation(ex.Message);
                }


            try
                {
                Layout delCSPContainer = this.FindByName<Layout>("DelCSPContainer");
                // Index 0 is skipped, so the first checkbox and label pair in the container is
                // never acted on.
                for (int i = 0; i < (delCSPContainer.Children.Count / 2); i++)
                {
                    if (i == 0)
                    {
                        continue;
                    }

                    CheckBox cb = delCSPContainer.Children[2 * i] as CheckBox;
                    if (cb.IsChecked == false)
                    {
                        continue;
                    }
                    String guid = (delCSPContainer.Children[2*i + 1] as Label).Text;

                    // Every per-card folder under HTHUsers/data is visited, so the files are
                    // removed for all cached cards, not just this one.
                    String dir = ConstPool.MyPathTemp + "/HTHUsers/data";
                    DirectoryInfo directory = new DirectoryInfo(dir);

                    DirectoryInfo[] cardids = directory.GetDirectories();

                    foreach (DirectoryInfo d in cardids)
                    {
                        String dircontainer = dir + "/" + d.Name + "/container.dat";
                        String dircontainermap = dir + "/" + d.Name + "/kxc" + guid + ".ini";
                        // File.Delete does not throw when the file is absent, so folders without
                        // these files are passed over.
                        File.Delete(dircontainer);
                        File.Delete(dircontainermap);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation(ex.Message);
            }

            // The popup closes with success even when the card or file steps failed, since both
            // only log their errors.
            BCanceled = false;
            Dismiss(true);

        }


        /// <summary>
        /// Rewrites the CMAP root (CMAPDIR) of the TCOS3 card for the ATR application; the credential
        /// IDs are deleted first when ResetCMAP is set.
        /// </summary>
        private void ResetCmapRootTCOS3()
        {
            ProgressBarPanel.BlockUIbyObject(this);
            try
            {
                // bData is laid out as 0x02, the AID length, then the AID bytes. Example: a 7-byte AID
                // gives 9 bytes, starting 02 07.
                byte[] bData = new byte[myCard.mCRD.mCardFileSystemInfo.aidATRapplication.Length + 2];
                myCard.mCRD.mCardFileSystemInfo.aidATRapplication.CopyTo(bData, 2);
                bData[0] = 0x02;
                // The length is cast to a single byte, so an AID longer than 255 bytes is truncated.
                bData[1] = (byte)myCard.mCRD.mCardFileSystemInfo.aidATRapplication.Length;
                //Note: uint data ordering is NOT lsb
                Span<byte> tempData = new byte[4];
                // The total length (AID length + 2) is placed in the low two bytes and then read back
                // as one uint in the machine's byte order. Example: 9 gives the bytes 09 00 00 00.
                tempData[0] = (byte)((myCard.mCRD.mCardFileSystemInfo.aidATRapplication.Length + 2) & 0xff);
                tempData[1] = (byte)(((myCard.mCRD.mCardFileSystemInfo.aidATRapplication.Length + 2) >> 8) & 0xff);
                tempData[2] = 0;
                tempData[3] = 0;
                Span<uint> atrApp = MemoryMarshal.Cast<byte, uint>(tempData);


                // The file session is logged out before the directory is selected; the finally block
                // logs out all sessions on every path.
                myCard.LogOut("File");
    			myCard.SelectFile("3F005015");

    			mscp_roots_proto mR = new();
                ByteBuilder V = new();
                V.Append32(atrApp[0]);
                V.AppendData(bData);
                mR.CmRoot.Value = V.ToByteBuilder();
                V.Clear();

                if (resetCMAP)
                {
                    // Entry 2 copies entry 1's pinslotId after it is set to null, so both end up null.
                    // Entries 1 and 2 both get pinref 129.
                    mR.CmRoot.PinSlotIdEntry[0].pinslotId = null;
                    mR.CmRoot.PinSlotIdEntry[1].pinslotId = null;
                    mR.CmRoot.PinSlotIdEntry[1].pinref = 129;
                    mR.CmRoot.PinSlotIdEntry[2].pinslotId = mR.CmRoot.PinSlotIdEntry[1].pinslotId;
                    mR.CmRoot.PinSlotIdEntry[2].pinref = 129;
                    mR.Response = deleteCredId(mR);
                    if (mR.Response != OpenSc.SC_SUCCESS)
                    {
                        CardError.MessageBoxShowScErrorText("deleteCredId", mR.Response);
                    }
                    // CMAPDIR is written only when deleting the credential IDs succeeded.
                    if (mR.Response == OpenSc.SC_SUCCESS)
                    {
                        mR.Response = myCard.WriteFile("CMAPDIR", GetPKCS(mR.CmRoot));
                        if (mR.Response != OpenSc.SC_SUCCESS)
                        {
                            CardError.MessageBoxShowScErrorText("WriteFile(CMAPDIR)", mR.Response);
                        }
                    }
                }
            }
            catch (Exception)
            {
    			// UnblockUI runs here and again after the finally block, so on failure it is called
    			// twice. Exceptions are not reported to the user.
    			ProgressBarPanel.UnblockUI();
    		}
    		finally
    		{
    			myCard.LogOutAll();
    		}
            ProgressBarPanel.UnblockUI();
        }

        /// <summary>
        /// TCOS 4 variant: selects the master file application and deletes one file in it, instead
        /// of the separate reset options.
        /// </summary>
        private void ResetTCOS4()
        {
            if (myCard == null)
            {
                return;
            }

            try
            {
                Logger.LogInformation("reader is: " + myCard.Reader);

                myCard.Connect(null, SmartCard.Connect_Shared, SmartCard.Connect_T1);

                Logger.LogInformation(myCard.Dump());

                TCOSCard tc = (TCOSCard)myCard;
                // The application must be selected first because the delete acts on the currently
                // selected DF.
                tc.SelectApplication(ConstPool.AppMfAid.Bytes);
                tc.DeleteFileCurrentDF(new byte[] { 0x01, 0x00 });

                myCard.Disconnect(SmartCard.Disposition_Leave);
                myCard.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogInformation(ex.Message);
            }

            // Same cache cleanup as ResetTCOS3, with the same skipping of the first pair.
            try
            {
                Layout delCSPContainer = this.FindByName<Layout>("DelCSPContainer");
                for (int i = 0; i < (delCSPContainer.Children.Count / 2); i++)
                {
                    if (i == 0)
                    {
                        continue;
                    }

                    CheckBox cb = delCSPContainer.Children[2 * i] as CheckBox;
                    if (cb.IsChecked == false)
                    {
                        continue;
                    }
                    string guid = (delCSPContainer.Children[2 * i + 1] as Label).Text;

                    String dir = ConstPool.MyPathTemp + "/HTHUsers/data";
                    DirectoryInfo directory = new DirectoryInfo(dir);

                    DirectoryInfo[] cardids = directory.GetDirectories();

                    foreach (DirectoryInfo d in cardids)
                    {
                        String dircontainer = dir + "/" + d.Name + "/container.dat";
                        String dircontainermap = dir + "/" + d.Name + "/kxc" + guid + ".ini";
                        File.Delete(dircontainer);
                        File.Delete(dircontainermap);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation(ex.Message);
            }

            BCanceled = false;
            Dismiss(true);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            AutoResetEvent.Set();
            Dismiss(true);
            return;
        }
    }
}
