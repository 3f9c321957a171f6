using CardManager.Classes;
using CardManager.Messages;
using CardManager.Strings;
using IO = System.IO;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using libSmartCard;
using libSmartCard.Exceptions;
using libSmartCard.I18N;
using libSmartCard.SmartCards;
using libSmartCard.Types;
using libSmartCard.Utility;
using Microsoft.Maui.Platform;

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
        set
        {
            pinAndCrKeyInfos = value;
            OnPropertyChanged();
        }
    }

    private object selectedPinOrCrKey;

    public object SelectedPinOrCrKey
    {
        set
        {
            selectedPinOrCrKey = value;
            OnPropertyChanged();
        }
    }

    private PinInfo selectedResetByPin;

    public PinInfo SelectedResetByPin
    {
        set
        {
            selectedResetByPin = value;
            OnPropertyChanged();
        }
    }

    private PinInfo selectedPin;

    public PinInfo SelectedPin
    {
        set
        {
            selectedPin = value;
            OnPropertyChanged();
        }
    }

    private CRKeyInfo selectedCrKey;

    public CRKeyInfo SelectedCrKey
    {
        set
        {
            selectedCrKey = value;
            OnPropertyChanged();
        }
    }

    private PinStatus pinStatus;

    public PinStatus PinStatus
    {
        set
        {
            pinStatus = value;
            OnPropertyChanged();
        }
    }


    private KeyDRecord keyDRecord;

    public KeyDRecord KeyDRecord
    {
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
        set
        {
            isEnabledPinEnter = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinChange
    {
        set
        {
            isEnabledPinChange = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledResetCount
    {
        set
        {
            isEnabledResetCount = value;
            OnPropertyChanged();
        }
    }

    public bool IsVisiblePinInit
    {
        set
        {
            isVisiblePinInit = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinInit
    {
        set
        {
            isEnabledPinInit = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledPinUnlock
    {
        set
        {
            isEnabledPinUnlock = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledCrKeyEnter
    {
        set
        {
            isEnabledCrKeyEnter = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabledCrKeyChange
    {
        set
        {
            isEnabledCrKeyChange = value;
            OnPropertyChanged();
        }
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
