using System.Globalization;
using System.Text;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Views;
using libSmartCard;
using LanguageResource = CardManager.Resources.Localization.LocalizedResources;

namespace CardManager.Views;

public partial class PinHandling : BasePage
{
	/// <summary>
	/// Write-only view of the page's binding context; every handler reads the model back by casting
	/// BindingContext to PinHandlingViewModel.
	/// </summary>
	public PinHandlingViewModel Model
	{
		set => BindingContext = value;
	}

	public PinHandling()
	{
		InitializeComponent();
        BindText();
        DetailTitle = LanguageResource.PinHandlingPage_Title;
        SizeChanged += OnPageSizeChanged;
        // The model is assigned after BindText and the size handler, so bindings resolve against
        // this fresh PinHandlingViewModel from the start.
        Model = new PinHandlingViewModel();
    }

	protected override void Init()
	{
		UpdatePinIcon();
	}

    /// <summary>The card's PINs and keys are read whenever the page gets Global (it is shown, the card changed).</summary>
    protected override void Load()
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        model.GlobalIni = _global;
        model.LoadPins();
        UpdatePinIcon();
    }

    private SmartCard Card => _global?.MyCard;

    /// <summary>Reads the selected PIN's state from the card again, then the icon and the buttons follow it.</summary>
    private void UpdatePin()
    {
        (BindingContext as PinHandlingViewModel).UpdatePin();
        UpdatePinIcon();
    }

    /// <summary>
    /// Picks the lock icon and the unlock label for the selected PIN; the label is visible only
    /// while that PIN or PUK is locked. The buttons follow the PIN's state.
    /// </summary>
    private void UpdatePinIcon()
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (model.SelectedPin?.IsPuk == true)
        {
            ImagePinLockIcon.Source = "lock_pu.png";
            LabelPinLock.Text = LanguageResource.General_Unlock + " " + LanguageResource.SecureElementMenu_PUKBlocked;
            LabelPinLock.IsVisible = model.SelectedPinIsLocked;
        }
        else
        {
            ImagePinLockIcon.Source = model.SelectedPinIsLocked ? "lock_closed.png" : "lock_open.png";
            LabelPinLock.Text = LanguageResource.General_Unlock + " " + LanguageResource.SecureElementMenu_PINBlocked;
            LabelPinLock.IsVisible = model.SelectedPinIsLocked;
        }
        // A "CR" entry needs a usable key, while a normal PIN must itself be usable; either way the card
        // must know it.
        ButtonPinEnter.IsEnabled = model.PinOK && ((model.SelectedPinDescription == "CR") ? model.IsEnabledCrKeyEnter : model.SelectedPinIsUsable);
        ButtonPinChange.IsEnabled = model.PinOK && model.SelectedPinIsUsable && model.SelectedCrKey == null;
        // The block button stays disabled for the PUK entry and for what nothing unblocks.
        ButtonPinBlock.IsEnabled = model.SelectedPinDescription != "PUK" && model.IsEnabledResetCount;
    }

    /// <summary>
    /// Runs when the user picks another PIN or challenge-response key, so results from the previous
    /// selection are cleared here.
    /// </summary>
    private void SelectedPinOrCrKey_Changed(object sender, EventArgs e)
    {
        UpdatePinIcon();
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        model.PinVerifyResult = null;
        model.PinChangeResult = null;
        model.PinResetCountResult = null;
    }

    /// <summary>
    /// Shows a PIN popup over the page and waits until it closes; Ok when the popup reports OK (its flag, or a
    /// result it closes with), the input as the popup's input gives it.
    /// </summary>
    private async Task<PinPopupReturn> ShowPinPopup(BasePopup popup, Func<object, string> input)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        model.BOkClicked = false;
        model.ClearPinEntries(true);
        object result = await this.ShowPopupAsync(popup);
        bool ok = model.BOkClicked || result is PinDataPair || result is string { Length: > 0 };
        return new PinPopupReturn { Result = ok ? PopupResult.Ok : PopupResult.Cancel, InputValue = ok ? input(result) : null };
    }

    /// <summary>
    /// Runs one PIN command with the PIN typed on the reader's pad while the pad popup is shown; the card's answer once
    /// the popup is gone.
    /// </summary>
    private async Task<CardResponse> OnPinPad(BasePopup popup, Func<CardResponse> command)
    {
        Task shown = this.ShowPopupAsync(popup);
        try { return await Task.Run(command); }
        finally { popup.Close(); await shown; }
    }

    /// <summary>A failed command whose status word is no wrong-PIN count (63Cx) is shown in a TextPopup.</summary>
    private void ShowCardError(CardResponse r, string title)
    {
        if (!r.Success && (r.SW & 0xFFF0) != 0x63C0)
            _ = this.ShowPopupAsync(new TextPopup(title, "The card refused the command: " + ((ushort)r.SW).ToString("X4")
                + (r.SW == 0x6983 ? " (blocked)" : r.SW == 0x6982 ? " (not allowed)" : "")));
    }

    private static byte[] Bytes(string pin) => Encoding.UTF8.GetBytes(pin);

    /// <summary>Authenticates the key with the 32 hex digits typed; other input is refused (6A80) and nothing is sent.</summary>
    private CardResponse AuthenticateCrKey(byte keyRef, string hex) => libPCSC.HelperClass.HexStringToByte(hex) is { Length: 16 } key
        ? Card.AuthenticateCrKey(keyRef, key) : new CardResponse(0x6A, 0x80, null, "6A80", "AuthenticateCrKey");

    /// <summary>
    /// A description starting with "CR" takes the challenge-response path, anything else the PIN
    /// verify path; each has a PIN pad branch and a keyboard branch.
    /// </summary>
    private async void ButtonPinEnter_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null) return;
        if (model.SelectedPinDescription.StartsWith("CR"))
        {
            ButtonCrKeyEnter_Clicked(sender, e);
        }
        else if (Global.AppGlobalSettings.UsePinPad)
        {
            PinInfo pin = model.Pkcs15Pins[model.SelectedPinIndex];
            CardResponse r = await OnPinPad(new LoginPinPadPopup(model), () => Card.PinPadCommand(0x20, 0x00, pin.PinID, pin.MinLength, pin.StoredLength));
            model.PinVerifyResult = r.Success ? "OK" : "";
            // The PIN state is refreshed after every attempt, including errors, because a
            // failed try can change the lock count.
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinEnter_Title);
        }
        else
        {
            CheckLoginResponse(await ShowPinPopup(new LoginPopup(model), _ => model.Pin), null);
        }
    }

    /// <summary>
    /// VERIFY with the PIN the popup took; the result label and the PIN's state show the answer.
    /// </summary>
    private void CheckLoginResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            PinInfo pin = model.Pkcs15Pins[model.SelectedPinIndex];
            CardResponse r = Card.PinCommand(0x20, 0x00, pin.PinID, Bytes(popupResponse.InputValue));
            model.PinVerifyResult = r.Success ? "OK" : "";
            if (r.Success) _global.LoggedInPinID = pin.PinID;
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinEnter_Title);
        }
    }

    private async void ButtonPinChange_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null || model.SelectedPinIndex < 0) return;
        model.ChangePin();
        if (Global.AppGlobalSettings.UsePinPad)
        {
            // The old PIN is verified on the pad, then the new one is set on it (CHANGE REFERENCE DATA, new PIN only).
            if (await this.ShowPopupAsync(new ChangePinPinPadPopup(model)) is not true) return;
            PinInfo pin = model.Pkcs15Pins[model.SelectedPinIndex];
            CardResponse r = await OnPinPad(new LoginPinPadPopup(model), () => Card.PinPadCommand(0x20, 0x00, pin.PinID, pin.MinLength, pin.StoredLength) is { Success: false } v ? v
                : Card.PinPadCommand(0x24, 0x01, pin.PinID, pin.MinLength, pin.StoredLength));
            model.PinChangeResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinChange_Title);
        }
        else
        {
            CheckPinChangeResponse(await ShowPinPopup(new ChangePinPopup(model), r => new string(((PinDataPair)r).NewPin)), null);
        }
    }

    /// <summary>
    /// CHANGE REFERENCE DATA with the old PIN and the new one; a new PIN out of the PIN's length range, or not
    /// typed the same twice, is refused before the card sees it.
    /// </summary>
    private void CheckPinChangeResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            PinInfo pin = model.Pkcs15Pins[model.SelectedPinIndex];
            string newPin = popupResponse.InputValue;
            if (newPin.Length < pin.MinLength || newPin.Length > pin.StoredLength || newPin != model.NewPin2)
            {
                model.PinChangeResult = "";
                _ = this.ShowPopupAsync(new TextPopup(model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinChange_Title,
                    string.Format(LanguageResource.PinHandlingPage_PinEnter_Information, pin.MinLength, pin.StoredLength)));
                return;
            }
            CardResponse r = Card.PinCommand(0x24, 0x00, pin.PinID, Bytes(model.Pin + newPin));
            model.PinChangeResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinChange_Title);
        }
    }

    /// <summary>
    /// Unlocks the selected PIN by what the card names as its unblocking object: a challenge-response key
    /// (authenticated, then a new PIN), the PUK typed on the reader's pad (the retry counter is reset) or the PUK and
    /// a new PIN typed in the app.
    /// </summary>
    private async void ButtonResetCount_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null) return;
        byte resetBy = model.SelectedPin?.ResetByID ?? model.SelectedCrKey?.ResetByID ?? 0;
        CRKeyInfo crKey = model.PinAndCrKeyInfos.OfType<CRKeyInfo>().FirstOrDefault(k => k.CrKeyID == resetBy);
        PinInfo puk = model.SelectedResetByPin;
        if (model.SelectedPin == null) return;
        if (crKey != null)
        {
            PinPopupReturn key = await ShowPinPopup(new AuthenticateCRPopup(model, true), r => (string)r);
            if (key.Result != PopupResult.Ok) return;
            CardResponse a = AuthenticateCrKey(crKey.CrKeyID, key.InputValue);
            if (!a.Success) { model.PinResetCountResult = ""; ShowCardError(a, crKey.Label); UpdatePin(); return; }
            CheckPinResetResponse(await ShowPinPopup(new ResetPinCRPopup(model), _ => model.NewPin), null);
        }
        else if (puk != null && Global.AppGlobalSettings.UsePinPad)
        {
            CardResponse r = await OnPinPad(new ResetPinPinPadPopup(model), () => Card.PinPadCommand(0x2C, 0x01, model.SelectedPin.PinID, puk.MinLength, puk.StoredLength));
            model.PinResetCountResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.General_Unlock);
        }
        else if (puk != null)
        {
            CheckResetCountResponse(await ShowPinPopup(new ResetPinPopup(model, puk.MinLength, puk.StoredLength), _ => model.ResetPin + model.NewPin), null);
        }
    }

    /// <summary>RESET RETRY COUNTER with the PUK followed by the new PIN.</summary>
    private void CheckResetCountResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            CardResponse r = Card.PinCommand(0x2C, 0x00, model.SelectedPin.PinID, Bytes(popupResponse.InputValue));
            model.PinResetCountResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.General_Unlock);
        }
    }

    private async void ButtonPinInit_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null || model.SelectedPinIndex < 0) return;
        if (Global.AppGlobalSettings.UsePinPad)
        {
            if (await this.ShowPopupAsync(new InitPinPinPadPopup(model)) is not true) return;
            PinInfo pin = model.Pkcs15Pins[model.SelectedPinIndex];
            CardResponse r = await OnPinPad(new LoginPinPadPopup(model), () => Card.PinPadCommand(0x24, 0x01, pin.PinID, pin.MinLength, pin.StoredLength));
            // Initialization reports through PinResetCountResult, the same field as
            // unblocking, so both show in one result slot.
            model.PinResetCountResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, LanguageResource.PinHandlingPage_PinInit_Title);
        }
        else
        {
            CheckPinInitResponse(await ShowPinPopup(new InitPinPopup(model), _ => model.NewPin), null);
        }
    }

    /// <summary>Sets the first PIN of a PIN in its transport state: CHANGE REFERENCE DATA, P1 01, the new PIN only.</summary>
    private void CheckPinInitResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            CardResponse r = Card.PinCommand(0x24, 0x01, model.Pkcs15Pins[model.SelectedPinIndex].PinID, Bytes(popupResponse.InputValue));
            model.PinResetCountResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, LanguageResource.PinHandlingPage_PinInit_Title);
        }
    }

    private void PickerPinUnlock_Changed(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        // The unlock button follows the chosen unlock method: there must be one, and the card must know the PIN.
        model.ButtonPinUnblockUnlockEnabled = model.IsEnabledResetCount;
    }

    /// <summary>After the challenge-response key was authenticated: RESET RETRY COUNTER, P1 02, with the new PIN.</summary>
    private void CheckPinResetResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            CardResponse r = Card.PinCommand(0x2C, 0x02, model.SelectedPin.PinID, Bytes(popupResponse.InputValue));
            model.PinResetCountResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, model.SelectedPinDescription + " " + LanguageResource.General_Unlock);
        }
    }

    private async void ButtonCrKeyEnter_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null || model.SelectedCrKey == null) return;
        CheckCrKeyEnterResponse(await ShowPinPopup(new AuthenticateCRPopup(model), r => (string)r), null);
    }

    /// <summary>GET CHALLENGE and EXTERNAL AUTHENTICATE with the key the popup took (32 hex digits).</summary>
    private void CheckCrKeyEnterResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            CardResponse r = AuthenticateCrKey(model.SelectedCrKey.CrKeyID, popupResponse.InputValue);
            model.PinVerifyResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, LanguageResource.PinHandlingPage_CrKeyResult_Title);
        }
    }

    private async void ButtonCrKeyChange_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (Card == null || model.SelectedCrKey == null) return;
        model.ChangeCrKey();
        CheckCrKeyChangeResponse(await ShowPinPopup(new ChangeCrKeyPopup(model), r => (string)r), null);
    }

    /// <summary>CHANGE REFERENCE DATA of the key (SecureMessaging.Parameter06) with the new key, once it is authenticated.</summary>
    private void CheckCrKeyChangeResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            byte[] key = libPCSC.HelperClass.HexStringToByte(popupResponse.InputValue);
            CardResponse r = key?.Length == 16 ? Card.ChangeCrKey(key) : new CardResponse(0x6A, 0x80, null, "6A80", "ChangeCrKey");
            model.CrKeyChangeResult = r.Success ? "OK" : "";
            UpdatePin();
            ShowCardError(r, LanguageResource.PinHandlingPage_CrKeyResult_Title);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Queued on the page's dispatcher because the icon handler changes controls.
        Dispatcher.Dispatch(UpdatePinIcon);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    /// <summary>
    /// Will be called initially at least once, even if size is -1/-1.
    /// BindingContext events are often called initially, beyond the initial OnPageSizeChanged() run.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPageSizeChanged(object sender, EventArgs e)
    {
        // Width is -1 before the first layout; the 40 subtracted here is added to the horizontal
        // padding.
        if (Width != -1)
        {
            // Mind that StackLayout evaluates WidthRequest and MinimumWidthRequest before it computes a minimum size.
            // Therefore setting WidthRequest to the full size, so that width on child visibility changes may also change accordingly.
            // If WidthRequest or even Width would equal -1, the label width would only accommodate its initial text, nothing more.
            LabelPinProtectionText.WidthRequest = Width - 2 * Layout.Padding.Left - 40;
        }
    }

    /// <summary>A result string as a colour: "OK" green, "" (failed) red, null (nothing ran) transparent.</summary>
    public partial class IconColorConverter : IValueConverter
    {
        public IconColorConverter() : base()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is not string s ? Colors.Transparent : s == "OK" ? Colors.Green : Colors.Red;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
