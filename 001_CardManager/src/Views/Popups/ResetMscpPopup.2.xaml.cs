using System.Runtime.InteropServices;
using libSmartCard;
using AppCultureLanguage;

namespace CardManager.Views.Popups;

public partial class ResetMscpPopup : BasePopup
{
    SmartCard myCard;
    bool resetCMAP;

    public SmartCard MyCard
    {
        set
        {
            myCard = value;
        }
    }
    public bool ResetCMAP
    {
        set
        {
            resetCMAP = value;
        }
    }
    public bool ResetTSECMAP
    {
        set
        {
        }
    }
    public bool ResetCACHE
    {
        set
        {
        }
    }
    public bool ResetCARDAPPS
    {
        set
        {
        }
    }
    public string[] DeleteableCSPFiles
    {
        set
        {
        }
    }


    public ResetMscpPopup(SmartCard s)
    {
        InitializeComponent();

        MyCard = s;
        ModalPinPopup = this;
		BindingContext = this;

        CultureItem.ActualCultureChanged += CultureLanguageChanged;
	}

    private void ButtonReset_Clicked(object sender, EventArgs e)
    {
        // Cards whose product name is TCOS3 use the TCOS3 path; every other card uses ResetTCOS4.
        if(myCard.atrPropBag.ProductName == ViewModels.CardKeys.Key_TCOS3)
        {
            ResetTCOS3();
        }
        else
        {
            ResetTCOS4();
        }
	
		// The waiting caller is released only after the reset has run.
		AutoResetEvent.Set();
    }

    private void ResetTCOS3()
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

    private void ResetTCOS4()
    {
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
		AutoResetEvent.Set();
    }
}
