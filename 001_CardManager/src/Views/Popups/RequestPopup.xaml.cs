using CardManager.Classes;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using libASN1;
using libASN1Attributes;
using libASN1GenericNames;
using libASN1Request;
using libASN1X509;
using libSmartCard;
using libSmartCard.Utility;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Linq;
using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using AppCultureLanguage;
using SharedCore;
using SmartCardManager.Controls;
using CardManager.ViewModels;
using static CardManager.Views.Personal.RequestKeyPage;
using static CardManager.Views.BasePage;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPopup : BasePopup
    {
        SmartCard myCard;
        Personal myParentPage;
        KeyInfo keyInfo;
        string config;
        bool bCreateCSR;
        int attributeRow;
        Dictionary<string, NameAttributeEntry> nameAttributesEntries = new();

        ObservableCollection<CertificateOutputFormatObj> m_lCertificateOutputFormats = new();
        ObservableCollection<MemberValues> m_lInitalValues = new();

        public SmartCard MyCard
        {
            set
            {
                myCard = value;
            }
        }

        public KeyInfo KeyInfo
        {
            set
            {
                keyInfo = value;
            }
        }

        public String Config
        {
            set
            {
                config = value;
            }
        }

        public bool BCreateCSR
        {
            set
            {
                bCreateCSR = value;
            }
        }

        public bool IsVisibleOutputFormat
        {
            set
            {
                RbPEM.IsVisible = value;
                RbDER.IsVisible = value;
            }
        }

        public bool IsVisibleKeyUsage
        {
            set
            {
                KeyUsageGrid.IsVisible = value;
            }
        }

        public bool IsVisibleExtendedKeyUsage
        {
            set
            {
                ExtendedKeyUsageGrid.IsVisible = value;
            }
        }
        public RequestPopup(SmartCard s, KeyInfo k, string config, bool bCreateCSR, Personal myParent)
        {
            InitializeComponent();

            Instance = this;
            myParentPage = myParent;
            myCard = s;
            keyInfo = k;
            this.config = config;
            this.bCreateCSR = bCreateCSR;

            // ModalPinPopup is set before BindingContext, so bindings evaluated during setup see it.
            this.ModalPinPopup = this;
            BindingContext = this;
            CultureItem.ActualCultureChanged += CultureLanguageChanged;

            m_lCertificateOutputFormats.Add(new CertificateOutputFormatObj(CResources.GetString("X509_DER_format"), CertificateOutputFormat.DER));
            m_lCertificateOutputFormats.Add(new CertificateOutputFormatObj(CResources.GetString("X509_PEM_format"), CertificateOutputFormat.PEM));
            // This placeholder row is cleared by ReadCsrConfigFromCard before any rows are drawn.
            m_lInitalValues.Add(new MemberValues("", ""));

            CreateUI("Requesting");

            PublicKeyEditor.Text = "";
            PublicKeyEditor.Focus();
            // Without a config argument the attribute configuration is read from the card.
            if (string.IsNullOrEmpty(config))
                ReadCsrConfigFromCard();
            else
                ReadConfig();


            NameAttributesGrid.Add(new Label
            {
                Text = "Key Length: " + k.NrBits + " Bits",
                Margin = new Thickness(15, 0),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 15,
            }, 0, attributeRow);
            attributeRow++;
            // Called without a name, so the caller's member name is used and bindings on
            // "RequestPopup" are told to refresh.
            OnPropertyChanged();
        }

        private void PublicKeyEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
#if ANDROID
                    StringBuilder sbLF = new StringBuilder();
                    string sLF = System.Environment.NewLine;
                    Encoding LFenc = Encoding.GetEncoding(StringHelpers.LatinCodePage);
                    byte[] bLF = LFenc.GetBytes(sLF);
                    byte nAsciiLF = bLF[0];

                    if (e.NewTextValue !=null)
                    {
                        foreach (char b in e.NewTextValue)
                        {
                            if ((b == nAsciiLF && b != 0x0a) || (b == 0x0a && nAsciiLF != 0x0a))
                            {
                                sbLF.Append(LFenc.GetString([nAsciiLF]));
                            }
                            else
                            {
                                sbLF.Append(b);
                            }
                        }
                    }

                    SetPublicKeyText(sbLF.ToString());
#else
                PublicKeyEditor.TextChanged -= this.PublicKeyEditor_TextChanged;
                // Line breaks already converted are taken back first, so none gets a second "\r".
                string snew = e.NewTextValue.Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine);
                PublicKeyEditor.Text = snew;
                PublicKeyEditor.TextChanged += this.PublicKeyEditor_TextChanged;
#endif

            }
            catch (Exception ex)
            {
                PublicKeyEditor.TextChanged += this.PublicKeyEditor_TextChanged;
                DisplayAlert("PublicKeyEditor_TextChanged", ex.Message, "OK");
                return ;
            }

            if (sender is not Editor editor) return;

            string temp = editor.Text.Replace(" ", "");
            temp = temp.Replace("\r", "", StringComparison.Ordinal);
            temp = temp.Replace("\n", "", StringComparison.Ordinal);

            // Empty or odd-length input is not a whole run of hex bytes yet, so it is not checked.
            if ((temp.Length <= 0) || (temp.Length % 2) != 0)
                return;

            for (int i = 0; i < temp.Length; i++)
            {
                bool bRes = Uri.IsHexDigit(temp[i]);
                if (bRes == false)
                {
                    // Unlike PublicKeyPopup, this restores the whole previous text instead of dropping
                    // one character.
                    SetPublicKeyText(e.OldTextValue);
                    break;
                }
            }
        }

        private void ButtonGenerate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.bCreateCSR == true)
                {

                    if (myParentPage != null)
                    {
                        Logger.LogInformation("Calling OutputGenerateCSR");
                        myParentPage.OutputGenerateCSR(keyInfo.Label, keyInfo.NrBits, PublicKeyEditor.Text);
                    }
                }
                else
                {
                    if (myParentPage != null)
                    {
                        Logger.LogInformation("Calling OutputGenerateKey");
                        myParentPage.OutputGenerateKey(keyInfo.Label, keyInfo.NrBits, PublicKeyEditor.Text);
                    }
                }

                AutoResetEvent.Set();
                Dismiss(true);
            }
            catch (Exception ex)
            {
                string sError = "";
                while (ex != null)
                {

                    sError += ": " + ex.Message;
                    ex = ex.InnerException;
                }

                DisplayAlert("ButtonGenerate_Clicked", sError, "OK");
                return;
            }
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            AutoResetEvent.Set();
            Dismiss(true);
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
#if !MACCATALYST

            PublicKeyEditor.TextChanged -= this.PublicKeyEditor_TextChanged;

            
            CancelCrMode(null);
            MainScrollView.ScrollToAsync(PublicKeyEditor, ScrollToPosition.MakeVisible, true);

            PublicKeyEditor.TextChanged += this.PublicKeyEditor_TextChanged;
#else
            MainScrollView.ScrollToAsync(PublicKeyEditor, ScrollToPosition.MakeVisible, true);
#endif
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
#if !MACCATALYST
            PublicKeyEditor.TextChanged -= this.PublicKeyEditor_TextChanged;

            
            CancelCrMode(null);
            MainScrollView.ScrollToAsync(PublicKeyEditor, ScrollToPosition.MakeVisible, true);

            PublicKeyEditor.TextChanged += this.PublicKeyEditor_TextChanged;
#else
            MainScrollView.ScrollToAsync(PublicKeyEditor, ScrollToPosition.MakeVisible, true);
#endif
        }

        private void NameAttribute_Changed(object sender, TextChangedEventArgs e)
        {
            var entryToCheck = sender as Entry;
            var text = entryToCheck?.Text;

            Logger.LogInformation(text);

            if (!nameAttributesEntries.ContainsKey(entryToCheck!.StyleId))
            {
                return;
            }

            if (text == null)
            {
                return;
            }

            NameAttributeEntry entry = nameAttributesEntries[entryToCheck!.StyleId];
            entry.Value = text;

            PushAttributes();
        }

        private void ReadConfig()
        {
            int row = 0;
            byte[] bASN1;
            Encoding latin1 = StringHelpers.GetEncoding("latin1");
            ASN1 asn1,innerASN1a,innerASN1b;

            try
            {
                bASN1 = System.Convert.FromBase64String(config);

                if (bASN1 == null)
                {
                    return;
                }

                asn1 = new ASN1(bASN1);

                innerASN1a = new ASN1(asn1.Get(0).Value);
                innerASN1b = new ASN1(asn1.Get(1).Value);
#if ANDROID
                try
                {
                    string format = innerASN1a.Get(0).String;
                }
                catch(Java.Lang.Exception ex)
                {
                    Logger.LogInformation("no output format CSR present");
                    innerASN1a = innerASN1b;
                }
#endif
                
            }
            catch (Exception e)
            {
                Logger.LogInformation(e.Message);
                return;
            }

            foreach (ASN1 a in innerASN1a)
            {
                string sValue;
                if (a.Tag == 0x13)
                {
                    sValue = latin1.GetString(a.Value);
                }
                else if (a.Tag == 0x14)
                {
                    sValue = latin1.GetString(a.Value);
                }
                else
                {
                    continue;
                }

                NameAttributeEntry nameEntry = new NameAttributeEntry(""+a.Tag, false, "", sValue);

                nameEntry.RequiredStatus = "optional";
                nameEntry.Label = nameEntry.TextTag;
                nameAttributesEntries.Add(nameEntry.StyleId, nameEntry);
            }

            NameAttributesGrid.ClearColumn(0);
            InitHeading("ATTRIBUTE VALUES", this.NameAttributesGrid);

            row = 1;
            foreach (NameAttributeEntry nameEntry in nameAttributesEntries.Values) {
                if (TestVisibility(nameEntry))
                {
                    Logger.LogInformation("Found according VisibilityBinding '"
                        + nameEntry.VisibilityBinding
                        + "' with visibility "
                        + nameEntry.RequiredStatus);

                    Label nameLabel = new Label
                    {
                        Text = nameEntry.Label + "*",
                        IsVisible = !nameEntry.Readonly,
                        Margin = new Thickness(15, 0),
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Start,
                        FontSize = 15,
                    };

                    NameAttributesGrid.Add(nameLabel, 0, row);
                    InitEntry(nameEntry, NameAttributesGrid, row);

                    row++;
                }
            }
        }
        private void PushAttributes()
        {
            SecureStringBuilder sbSignature = new SecureStringBuilder();
            SecureStringBuilder sbKeyUsageValues = new SecureStringBuilder();

            foreach (NameAttributeEntry nameEntry in nameAttributesEntries.Values)
            {
                if (TestVisibility(nameEntry))
                {
                    sbSignature.Append(nameEntry.Signature);
                }

                if (nameEntry.IsBooleanChoice)
                {
                    sbKeyUsageValues.Append(nameEntry.Name);
                }
            }
        }

        private void ReadCsrConfigFromCard()
        {
            // The UI stays blocked while the card is read.
            ProgressBarPanel.BlockUIbyObject(PopupBorder);
            try
            {
                byte[] cfgbytes = myCard.GetCsrAttributeConfig(CardFileSystemInfo.MgmSlot);
                // A null result from the card becomes a WarningException with a localized message.
                config = Encoding.UTF8.GetString(cfgbytes ?? throw new WarningException(CResources.GetString("M_ERROR_X")));

                // The config is a space-separated list of name=value pairs. Example: "CN=Max O=Org" gives
                // the rows (CN, Max) and (O, Org). Empty tokens (an empty config, a trailing or doubled
                // space) are left out.
                string[] config_split = config.Split(" ", StringSplitOptions.RemoveEmptyEntries);

                m_lInitalValues.Clear();
                foreach (string t in config_split)
                {
                    // A token without '=' makes IndexOf return -1 and the range throws.
                    string tempName = t[..t.IndexOf("=", StringComparison.Ordinal)];
                    // Only the first '=' splits the pair, so the value may contain further '=' characters.
                    string tempValue = t[(t.IndexOf("=", StringComparison.Ordinal) + 1)..];
                    m_lInitalValues.Add(new MemberValues(tempName, tempValue));
                }
                PushInitialValues();
            }
            finally
            {
                // The UI is unblocked also when reading or parsing fails.
                ProgressBarPanel.UnblockUI();
            }
        }

        private void PushInitialValues()
        {
            // The grid is rebuilt from scratch each time. Row 0 holds the headers, so attribute rows
            // start at row 1.
            NameAttributesGrid.Children.Clear();
            NameAttributesGrid.Add(new Label { Text = ViewModels.CResources.GetString("NameAttribute") }, 0, 0);
            NameAttributesGrid.Add(new Label { Text = ViewModels.CResources.GetString("NameAttributeType") }, 1, 0);
            NameAttributesGrid.Add(new Label { Text = ViewModels.CResources.GetString("NameAttributePrint") }, 2, 0);

            int i = 1;
            foreach (MemberValues mv in m_lInitalValues)
            {
                // Column 0 gets a blank label so the row has a cell in every column.
                NameAttributesGrid.Add(new Label { Text = " " }, 0, i);
                Entry t = new()
                {
                    Text = mv.value,
                    MaxLength = 256,
                };
                t.Focused += Entry_Focused;
                t.Unfocused += Entry_Unfocused;
                t.TextChanged += NameAttribute_Changed;
                NameAttributesGrid.Add(t, 1, i);
                NameAttributesGrid.Add(new Label { Text = mv.name }, 2, i);
                ++i;
            }
        }

        private void SetPublicKeyText(string sTemp)
        {
            int iCursorPos = PublicKeyEditor.CursorPosition;
            PublicKeyEditor.Text = SharedCore.StringByteArrayConverter.HexStringAddSpaceEveryByte(sTemp, 64);
            // Same cursor rule as PublicKeyPopup.SetText: at the end it stays at the end, otherwise it
            // moves to the start of the current group.
            if (iCursorPos == sTemp.Length)
                PublicKeyEditor.CursorPosition = PublicKeyEditor.Text.Length;
            else
            {
                int i = PublicKeyEditor.Text.Remove(iCursorPos).LastIndexOf(' ');
                PublicKeyEditor.CursorPosition = (i < 0) ? 0 : i + 1;
            }
        }
    }
}
