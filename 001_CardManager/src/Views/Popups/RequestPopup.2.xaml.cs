using AppCultureLanguage;
using CardManager.Classes;
using libSmartCard;
using SharedCore;
using SmartCardManager.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using static CardManager.Views.Personal.RequestKeyPage;

namespace CardManager.Views.Popups;

public partial class RequestPopup : BasePopup
{
	SmartCard myCard;
	Personal myParent;
	KeyInfo myKeyInfos;
	string config;

	ObservableCollection<CertificateOutputFormatObj> m_lCertificateOutputFormats = new();
	ObservableCollection<MemberValues> m_lInitalValues = new();

    /// <summary>
    /// The config argument is overwritten by ReadConfig with the attribute configuration read from
    /// the card.
    /// </summary>
    public RequestPopup(SmartCard s, KeyInfo k, string config, bool bCreateCSR, Personal myParent)
    {
        InitializeComponent();

        MyCard = s;
        this.myKeyInfos = k;
        this.myParent = myParent;
        this.config = config;
        BCreateCSR = bCreateCSR;

        // ModalPinPopup is set before BindingContext, so bindings evaluated during setup see it.
        this.ModalPinPopup = this;
        BindingContext = this;
        CultureItem.ActualCultureChanged += CultureLanguageChanged;

        m_lCertificateOutputFormats.Add(new CertificateOutputFormatObj(CResources.GetString("X509_DER_format"), CertificateOutputFormat.DER));
        m_lCertificateOutputFormats.Add(new CertificateOutputFormatObj(CResources.GetString("X509_PEM_format"), CertificateOutputFormat.PEM));
        // This placeholder row is cleared by ReadConfig before any rows are drawn.
        m_lInitalValues.Add(new MemberValues("", ""));

        ReadConfig();
        // Called without a name, so the caller's member name is used and bindings on
        // "RequestPopup" are told to refresh.
        OnPropertyChanged();
        // Scrolling is turned off in both directions.
        MainScrollView.Orientation = ScrollOrientation.Neither;
    }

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
        }
    }
    public string Config
    {
        set
        {
        }
    }
    bool bCreateCSR;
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

    private void PublicKeyEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not Editor editor) return;

        string temp = editor.Text.Replace(" ", "");
        temp = temp.Replace("\r", "", StringComparison.Ordinal);
        temp = temp.Replace("\n", "", StringComparison.Ordinal);

        // Empty or odd-length input is not a whole run of hex bytes yet, so it is not checked.
        if ((temp.Length <= 0) || (temp.Length % 2) != 0)
            return;

        for (int i = 0; i < temp.Length; i++)
        {
            bool bRes = SharedCore.StringByteArrayConverter.ByteArrayToHexString(Convert.ToByte(temp[i]), out string g2);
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
		AutoResetEvent.Set();
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
		AutoResetEvent.Set();
    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
	}

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
    }

    private void NameAttribute_Changed(object sender, TextChangedEventArgs e)
    {
    }

    private void ReadConfig()
    {
        // The UI stays blocked while the card is read. If an exception is thrown, UnblockUI is
        // never reached.
        ProgressBarPanel.BlockUIbyObject(PopupBorder);
        byte[] cfgbytes = myCard.GetCsrAttributeConfig(CardFileSystemInfo.MgmSlot);
        // A null result from the card becomes a WarningException with a localized message.
        config = Encoding.UTF8.GetString(cfgbytes ?? throw new WarningException(CResources.GetString("M_ERROR_X")));

        // The config is a space-separated list of name=value pairs. Example: "CN=Max O=Org" gives
        // the rows (CN, Max) and (O, Org).
        string[] config_split = config.Split(" ");

        m_lInitalValues.Clear();
        foreach (string t in config_split)
        {
            // A token without '=' makes IndexOf return -1 and the range throws. Two spaces in a
            // row produce an empty token, which fails the same way.
            string tempName = t[..t.IndexOf("=", StringComparison.Ordinal)];
            // Only the first '=' splits the pair, so the value may contain further '=' characters.
            string tempValue = t[(t.IndexOf("=", StringComparison.Ordinal) + 1)..];
            m_lInitalValues.Add(new MemberValues(tempName, tempValue));
        }
        PushAttributes();

        ProgressBarPanel.UnblockUI();
    }

    private void PushAttributes()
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
