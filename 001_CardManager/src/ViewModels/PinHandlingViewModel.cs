using CardManager.Classes;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using libSmartCard;

namespace CardManager.ViewModels;

/// <summary>
/// Holds the PIN and challenge-response key selection. The change methods only write
/// SecureMessaging parameters and never talk to the card.
/// </summary>
public class PinHandlingViewModel : INotifyPropertyChanged
{
    public Global GlobalIni;
    public DataSet PinVerifyRules;

    private List<object> pinAndCrKeyInfos;

    public List<object> PinAndCrKeyInfos
    {
        get => pinAndCrKeyInfos;
        set
        {
            pinAndCrKeyInfos = value;
            OnPropertyChanged();
        }
    }

    private object selectedPinOrCrKey;

    public object SelectedPinOrCrKey
    {
        get => selectedPinOrCrKey;
        set
        {
            // A picker that loses its items for a moment (its page moves under a popup) sets null: the selection stays.
            if (value == null && pinAndCrKeyInfos?.Count > 0) return;
            selectedPinOrCrKey = value;
            OnPropertyChanged();
            SelectedPin = value as PinInfo;
            SelectedCrKey = value as CRKeyInfo;
            byte resetBy = selectedPin?.ResetByID ?? selectedCrKey?.ResetByID ?? 0;
            SelectedResetByPin = Pkcs15Pins.Find(p => p.PinID == resetBy);
            ResetByList = pinAndCrKeyInfos.Where(o => (o as PinInfo)?.PinID == resetBy || (o as CRKeyInfo)?.CrKeyID == resetBy).Select(o => o.ToString()).ToList();
            OnPropertyChanged(nameof(SelectedPinDescription));
            OnPropertyChanged(nameof(SelectedPinIndex));
            UpdatePin();
        }
    }

    private PinInfo selectedResetByPin;

    public PinInfo SelectedResetByPin
    {
        get => selectedResetByPin;
        set
        {
            selectedResetByPin = value;
            OnPropertyChanged();
        }
    }

    private PinInfo selectedPin;

    public PinInfo SelectedPin
    {
        get => selectedPin;
        set
        {
            selectedPin = value;
            OnPropertyChanged();
        }
    }

    private CRKeyInfo selectedCrKey;

    public CRKeyInfo SelectedCrKey
    {
        get => selectedCrKey;
        set
        {
            selectedCrKey = value;
            OnPropertyChanged();
        }
    }

    private PinStatus pinStatus;

    public PinStatus PinStatus
    {
        get => pinStatus;
        set
        {
            pinStatus = value;
            OnPropertyChanged();
        }
    }


    private KeyDRecord keyDRecord;

    public KeyDRecord KeyDRecord
    {
        get => keyDRecord;
        set
        {
            keyDRecord = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A plain field, so changing it does not notify the view.
    /// </summary>
    public bool PukFileExists;

    private List<string> resetByList;

    public List<string> ResetByList
    {
        get => resetByList;
        set
        {
            resetByList = value;
            OnPropertyChanged();
        }
    }

    private bool isEnabledPinEnter;
    private bool isEnabledPinChange;
    private bool isEnabledResetCount;
    private bool isVisiblePinInit;
    private bool isEnabledPinInit;
    private bool isEnabledPinUnlock;
    private bool isEnabledCrKeyEnter;
    private bool isEnabledCrKeyChange;

    public bool IsEnabledPinEnter
    {
        get => isEnabledPinEnter;
        set
        {
            isEnabledPinEnter = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinChange
    {
        get => isEnabledPinChange;
        set
        {
            isEnabledPinChange = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledResetCount
    {
        get => isEnabledResetCount;
        set
        {
            isEnabledResetCount = value;
            OnPropertyChanged();
        }
    }

    public bool IsVisiblePinInit
    {
        get => isVisiblePinInit;
        set
        {
            isVisiblePinInit = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinInit
    {
        get => isEnabledPinInit;
        set
        {
            isEnabledPinInit = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinUnlock
    {
        get => isEnabledPinUnlock;
        set
        {
            isEnabledPinUnlock = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledCrKeyEnter
    {
        get => isEnabledCrKeyEnter;
        set
        {
            isEnabledCrKeyEnter = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledCrKeyChange
    {
        get => isEnabledCrKeyChange;
        set
        {
            isEnabledCrKeyChange = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The PINs of the card's list (PUKs included).</summary>
    public List<PinInfo> Pkcs15Pins => pinAndCrKeyInfos?.OfType<PinInfo>().ToList() ?? new List<PinInfo>();
    /// <summary>Index of the selected PIN in Pkcs15Pins; -1 when a challenge-response key (or nothing) is selected.</summary>
    public int SelectedPinIndex => Pkcs15Pins.IndexOf(selectedPin);
    /// <summary>The label of the selected PIN or key ("PUK", "CR" ...).</summary>
    public string SelectedPinDescription => selectedPin?.Label ?? selectedCrKey?.Label ?? "";
    /// <summary>The card knows the selected PIN or key.</summary>
    public bool PinOK => pinStatus?.Found == true;
    public bool SelectedPinIsLocked => pinStatus?.Locked == true;
    /// <summary>Found, not blocked and not in its transport state.</summary>
    public bool SelectedPinIsUsable => PinOK && !pinStatus.Locked && !pinStatus.NullPin;
    /// <summary>What the card tells about the selected PIN: its transport state, blocked, verified or the tries left.</summary>
    public string PinStateText => pinStatus == null ? "" : !pinStatus.Found ? "unknown to the card (" + pinStatus.statusword.ToString("X4") + ")"
        : pinStatus.NullPin ? "transport state: initialise it" : pinStatus.Locked ? "blocked"
        : pinStatus.statusword == 0x9000 ? "verified" : pinStatus.RetryCount + " tries left";

    /// <summary>Reads the PINs and keys from the card (Global's card); the first one is selected.</summary>
    public void LoadPins()
    {
        PinAndCrKeyInfos = GlobalIni?.MyCard?.getPinsAndCrKeys() ?? new List<object>();
        OnPropertyChanged(nameof(Pkcs15Pins));
        SelectedPinOrCrKey = pinAndCrKeyInfos.FirstOrDefault();
    }

    /// <summary>Reads the selected PIN's or key's state from the card again and sets the buttons from it.</summary>
    public void UpdatePin()
    {
        byte id = selectedPin?.PinID ?? selectedCrKey?.CrKeyID ?? 0;
        PinStatus = id == 0 || GlobalIni?.MyCard == null ? null : GlobalIni.MyCard.getPinStatus(id);
        IsEnabledPinEnter = IsEnabledPinChange = SelectedPinIsUsable;
        IsEnabledResetCount = IsEnabledPinUnlock = PinOK && (selectedPin?.ResetByID ?? selectedCrKey?.ResetByID ?? 0) != 0;
        IsVisiblePinInit = IsEnabledPinInit = pinStatus?.NullPin == true;
        IsEnabledCrKeyEnter = selectedCrKey != null && SelectedPinIsUsable;
        IsEnabledCrKeyChange = selectedCrKey != null && PinOK;
        OnPropertyChanged(nameof(PinOK));
        OnPropertyChanged(nameof(PinStateText));
    }

    /// <summary>Smallest and largest length of the selected PIN (from the card's list); the popups check new PINs against them.</summary>
    public int PinLenMin => selectedPin?.MinLength ?? 0;
    public int PinLenMax => selectedPin?.StoredLength > 0 ? selectedPin.StoredLength : 16;

    private string pinVerifyResult, pinChangeResult, pinResetCountResult, crKeyChangeResult;
    /// <summary>Results of the last command ("OK", "" after a failure, null when none ran).</summary>
    public string PinVerifyResult { get => pinVerifyResult; set { pinVerifyResult = value; OnPropertyChanged(); } }
    public string PinChangeResult { get => pinChangeResult; set { pinChangeResult = value; OnPropertyChanged(); } }
    public string PinResetCountResult { get => pinResetCountResult; set { pinResetCountResult = value; OnPropertyChanged(); } }
    public string CrKeyChangeResult { get => crKeyChangeResult; set { crKeyChangeResult = value; OnPropertyChanged(); } }
    public bool ButtonPinUnblockUnlockEnabled { set => IsEnabledPinUnlock = value; }

    // What the popups' entries hold; the popups check them, the page sends them.
    private string pin = "", newPin = "", newPin2 = "", resetPin = "", defaultCr = "";
    public string Pin { get => pin; set { pin = value ?? ""; OnPropertyChanged(); } }
    public string NewPin { get => newPin; set { newPin = value ?? ""; OnPropertyChanged(); } }
    public string NewPin2 { get => newPin2; set { newPin2 = value ?? ""; OnPropertyChanged(); } }
    public string ResetPin { get => resetPin; set { resetPin = value ?? ""; OnPropertyChanged(); } }
    public string DefaultCr { get => defaultCr; set { defaultCr = value ?? ""; OnPropertyChanged(); } }
    /// <summary>The (old) PIN and the new PIN as characters (ChangePinPopup returns them).</summary>
    public IList<char> PinDefault { get => Pin.ToList(); set => Pin = value == null ? "" : new string(value.ToArray()); }
    public IList<char> RePinDefault { get => NewPin.ToList(); set => NewPin = value == null ? "" : new string(value.ToArray()); }
    public bool BCanceled { get; set; }
    public bool BOkClicked { get; set; }
    /// <summary>The pad popups' OK: closes the popup given as parameter with true.</summary>
    public ICommand PopupOkCommand { get; } = new Command<CommunityToolkit.Maui.Views.Popup>(p => p.Close(true));

    /// <summary>Empties what the popups hold (the CR key too when withCr) and the given entries.</summary>
    public void ClearPinEntries(bool withCr, params Entry[] entries)
    {
        Pin = NewPin = NewPin2 = ResetPin = "";
        if (withCr) DefaultCr = "";
        foreach (Entry e in entries) if (e != null) e.Text = "";
    }

    /// <summary>
    /// Parameter 06 is set to the PIN being changed and Parameter 07 to the PIN that resets it, or
    /// 0 when none is chosen. With no PIN selected, nothing is written and earlier values remain.
    /// </summary>
    public void ChangePin()
    {
        if (selectedPin is not null)
        {
            SecureMessaging.Parameter05 = 0;
            SecureMessaging.Parameter06 = selectedPin.PinID;
            SecureMessaging.Parameter07 = selectedResetByPin is null ? (byte)0 : selectedResetByPin.PinID;
        }
    }

    /// <summary>
    /// A selected PIN takes precedence. The key change is prepared only when no PIN is selected and
    /// a key is.
    /// </summary>
    public void ChangeCrKey()
    {
        if (selectedPin is null && selectedCrKey is not null)
        {
            SecureMessaging.Parameter05 = 0;
            SecureMessaging.Parameter06 = selectedCrKey.CrKeyID;
            // The reset PIN applies to key changes too. It is 0 when none is chosen.
            SecureMessaging.Parameter07 = selectedResetByPin is null ? (byte)0 : selectedResetByPin.PinID;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>The old and the new PIN that ChangePinPopup returns.</summary>
public class PinDataPair
{
    public char[] OldPin { get; set; }
    public char[] NewPin { get; set; }
}
