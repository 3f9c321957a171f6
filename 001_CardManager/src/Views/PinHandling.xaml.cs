using CardManager.Classes;
using CardManager.ViewModels;
using SmartCard.EventHandling;
using SmartCard.Reader;
using SmartCard.Util;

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

	protected void Init()
	{
		UpdatePinIcon();
	}

    /// <summary>
    /// Picks the lock icon and the unlock label for the selected PIN; the label is visible only
    /// while that PIN or PUK is locked.
    /// </summary>
    private void UpdatePinIcon()
    {
        if (CardInterface.SelectedPinIsPUK)
        {
            ImagePinLockIcon.LoadFromAppResource("lock_pu.png");
            LabelPinLock.Text = LanguageResource.General_Unlock + " " + LanguageResource.SecureElementMenu_PUKBlocked;
            LabelPinLock.IsVisible = CardInterface.SelectedPinIsLocked;
        }
        else
        {
            ImagePinLockIcon.LoadFromAppResource(CardInterface.SelectedPinIsLocked ? "lock_closed.png" : "lock_open.png");
            LabelPinLock.Text = LanguageResource.General_Unlock + " " + LanguageResource.SecureElementMenu_PINBlocked;
            LabelPinLock.IsVisible = CardInterface.SelectedPinIsLocked;
        }
    }

    /// <summary>
    /// Runs when the user picks another PIN or challenge-response key, so results from the previous
    /// selection are cleared here.
    /// </summary>
    private void SelectedPinOrCrKey_Changed(object sender, EventArgs e)
    {
        UpdatePinIcon();
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        // A "CR" entry needs the reader to support PIN verify, while a normal PIN must itself be
        // usable; either way the entered PIN must be OK.
        ButtonPinEnter.IsEnabled = model.PinOK && ((model.SelectedPinDescription == "CR") ? CardInterface.CtSupportsPinVerify : CardInterface.SelectedPinIsUsable);
        ButtonPinChange.IsEnabled = model.PinOK && CardInterface.SelectedPinIsUsable;
        // The block button stays disabled only for the PUK entry.
        ButtonPinBlock.IsEnabled = model.SelectedPinDescription != "PUK";
        model.PinVerifyResult = null;
        model.PinChangeResult = null;
        model.PinResetCountResult = null;
    }

    /// <summary>
    /// A description starting with "CR" takes the challenge-response path, anything else the PIN
    /// verify path; each has a PIN pad branch and a keyboard branch.
    /// </summary>
    private void ButtonPinEnter_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (model.SelectedPinDescription.StartsWith("CR"))
        {
            if (CardReaderPool.AssumedPinPad)
            {
                GenerateSecureEntryRequest request = null;
                // Only PKCS15 cards take the request from the selected key; other card types use
                // the fixed request below with 4 to 8 digits and a 45000 ms (45 s) timeout.
                if (CardInterface.CurrentCardType == CardType.PKCS15)
                {
                    request = CardInterface.PinPad_CR_Enter(model.SelectedCrKey);
                }
                else
                {
                    request = new GenerateSecureEntryRequest
                    {
                        CardPin = new byte[] { 0xA0, 0x03 },
                        KeyNo = 0x0F,
                        MinPinLength = 4,
                        MaxPinLength = 8,
                        Timeout = 45000,
                    };
                }
                Action<byte[]> resultAction = delegate (byte[] response)
                {
                    PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                    // The last two bytes of the response are dropped as the status word; a
                    // response shorter than two bytes makes this length negative and throws.
                    byte[] respOnly = new byte[response.Length - 2];
                    Array.Copy(response, 0, respOnly, 0, respOnly.Length);
                    CardInterface.CardInfo.LastCrKeyChallenge = respOnly;

                    // The hex string gets a line break after every 32 characters (16 bytes); the
                    // step of 33 skips the inserted newline. For example, 40 bytes give 80
                    // characters shown as 32 + 32 + 16.
                    string cv = Utilities.ToHexString(respOnly);
                    int pos = 0;
                    while (pos < cv.Length)
                    {
                        if (pos + 32 < cv.Length)
                        {
                            cv = cv[..(pos + 32)] + "\n" + cv[(pos + 32)..];
                            pos += 33;
                        }
                        else
                        {
                            pos = cv.Length;
                        }
                    }

                    PopupHandling.ShowMessage(new() { Title = LanguageResource.PinHandlingPage_CrKeyResult_Title, Label = cv }, (PopupReturn r, EventArgs e) =>
                    {
                        model.PinVerifyResult = "OK";
                    });
                };
                // Errors from the PIN pad are ignored on the challenge-response path, so no result
                // is shown.
                Action errorAction = delegate ()
                {
                };
                CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
            }
            else
            {
                // In the keyboard branch this request is built but not used afterwards.
                GenerateInputRequest request = CardInterface.GenerateCrKeyChallengeRequest();
                PopupHandling.ShowInput(new() {
                        IsCancelable = true,
                        Title = LanguageResource.PinHandlingPage_CrKeyEnter_Title,
                        Label = LanguageResource.PinHandlingPage_CrKeyEnter_Name,
                        MaxLength = (CardInterface.CurrentCardType == CardType.PKCS15) ? 255 : 8,
                        OtherAllowedText = ((CardInterface.CurrentCardType == CardType.PKCS15) ? "0123456789" : ""),
                        Placeholder = (CardInterface.CurrentCardType == CardType.PKCS15) ? LanguageResource.PinHandlingPage_CrKeyEnter_Placeholder : "",
                        RequestedLength = (CardInterface.CurrentCardType == CardType.PKCS15) ? 255 : 8,
                        SpecificLength = (CardInterface.CurrentCardType == CardType.PKCS15) ? false : true,
                    },
                    CheckCrKeyEnterResponse);
            }
        }
        else
        {
            if (CardReaderPool.AssumedPinPad)
            {
                GenerateSecureEntryRequest request = CardInterface.PinPad_PIN_Enter(model.SelectedPinDescription);
                Action<byte[]> resultAction = delegate (byte[] response)
                {
                    PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                    if (CardInterface.CurrentCardType == CardType.PKCS15)
                    {
                        CardInterface.VerifyPin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), out var success);
                    }
                    else
                    {
                        CardInterface.VerifyPin(CardInterface.SelectedPinNumber, out var success);
                    }
                    // Success needs both a zero lock count and status word 0x9000; any other
                    // status word gives an empty result.
                    if (CardInterface.SelectedPinLockcountReached == 0 && CardInterface.LastCommandStatus.SW == 0x9000)
                    {
                        model.PinVerifyResult = "OK";
                    }
                    else
                    {
                        model.PinVerifyResult = "";
                    }
                    // The PIN state is refreshed after every attempt, including errors, because a
                    // failed try can change the lock count.
                    UpdatePin();
                };
                Action errorAction = delegate ()
                {
                    UpdatePin();
                };
                CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
            }
            else
            {
                PopupHandling.ShowInput(new() {
                        IsCancelable = true,
                        Title = model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinEnter_Title,
                        Label = model.SelectedPinDescription,
                        MaxLength = 8,
                        OtherAllowedText = "",
                        Placeholder = LanguageResource.PinHandlingPage_PinEnter_Information,
                        RequestedLength = 8,
                        SpecificLength = false,
                    },
                    CheckLoginResponse);
            }
        }
    }

    /// <summary>
    /// The keyboard verify path always uses the PKCS15 reference data, for every card type.
    /// </summary>
    private void CheckLoginResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            CardInterface.VerifyPin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), popupResponse.InputValue, out var success);
            if (CardInterface.SelectedPinLockcountReached == 0 && CardInterface.LastCommandStatus.SW == 0x9000)
            {
                model.PinVerifyResult = "OK";
            }
            else
            {
                model.PinVerifyResult = "";
            }
            UpdatePin();
        }
    }

    private void ButtonPinChange_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (CardReaderPool.AssumedPinPad)
        {
            GenerateSecureEntryRequest request = CardInterface.PinPad_PIN_Replace(model.SelectedPinDescription);
            Action<byte[]> resultAction = delegate (byte[] response)
            {
                PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                if (CardInterface.CurrentCardType == CardType.PKCS15)
                {
                    // On the PIN pad path the new PIN comes from the pad, so only the reference
                    // data is passed, once for the old PIN and once for the new one.
                    model.PinChangeResult = (CardInterface.ChangePin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex])) == 0) ? "OK" : "";
                }
                else
                {
                    model.PinChangeResult = (CardInterface.ChangePin(CardInterface.SelectedPinNumber) == 0) ? "OK" : "";
                }
                UpdatePin();
            };
            Action errorAction = delegate ()
            {
                UpdatePin();
            };
            CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
        }
        else
        {
            // Builds a comma-separated list of hex values around byte 3 of the selected PIN
            // number, from minus to plus StoredLength, capped at 0x9F and floored at 0. For
            // example, byte 0x10 with length 1 gives "10,10,11,0F".
            string NotAllowedPinPattern = "";
            for (int radius = 0; radius <= model.Pkcs15Pins[model.SelectedPinIndex].StoredLength; radius++)
            {
                if (CardInterface.SelectedPinNumber[3] + radius <= 0x9F)
                {
                    NotAllowedPinPattern += (((int)(CardInterface.SelectedPinNumber[3] + radius)).ToString("X2") + ",");
                }
                if (CardInterface.SelectedPinNumber[3] >= radius)
                {
                    NotAllowedPinPattern += (((int)(CardInterface.SelectedPinNumber[3] - radius)).ToString("X2") + ",");
                }
            }
            // Removes the trailing comma; the loop always adds at least one entry because radius 0
            // runs at least once.
            NotAllowedPinPattern = NotAllowedPinPattern[..^1];
            PopupHandling.ShowInput(new()
            {
                IsCancelable = true,
                Title = model.SelectedPinDescription + " " + LanguageResource.PinHandlingPage_PinChange_Title,
                Label = LanguageResource.General_New + " " + model.SelectedPinDescription,
                MaxLength = model.Pkcs15Pins[model.SelectedPinIndex].MinLength,
                NotAllowedPattern = (CardInterface.CurrentCardType == CardType.PKCS15) ? NotAllowedPinPattern : "",
                OtherAllowedText = (CardInterface.CurrentCardType == CardType.PKCS15) ? "0123456789" : "",
                Placeholder = (CardInterface.CurrentCardType == CardType.PKCS15) ? string.Format(LanguageResource.PinHandlingPage_PinEnter_Information, model.Pkcs15Pins[model.SelectedPinIndex].MinLength) : "",
                RequestedLength = model.Pkcs15Pins[model.SelectedPinIndex].MinLength,
                SpecificLength = true,
            }, CheckPinChangeResponse);
        }
    }

    /// <summary>
    /// Only reached from the keyboard branch, yet it checks AssumedPinPad again because the setting
    /// may have been changed while the popup was open.
    /// </summary>
    private void CheckPinChangeResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            if (!CardReaderPool.AssumedPinPad)
            {
                if (CardInterface.CurrentCardType == CardType.PKCS15)
                {
                    model.PinChangeResult = (CardInterface.ChangePin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), popupResponse.InputValue) == 0) ? "OK" : "";
                }
                else
                {
                    model.PinChangeResult = (CardInterface.ChangePin(popupResponse.InputValue) == 0) ? "OK" : "";
                }
                UpdatePin();
            }
            else
            {
                GenerateSecureEntryRequest request = CardInterface.PinPad_PIN_Replace(model.SelectedPinDescription, PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]));
                Action<byte[]> resultAction = delegate (byte[] response)
                {
                    PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                    if (CardInterface.CurrentCardType == CardType.PKCS15)
                    {
                        model.PinChangeResult = (CardInterface.ChangePin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex])) == 0) ? "OK" : "";
                    }
                    else
                    {
                        model.PinChangeResult = (CardInterface.ChangePin(CardInterface.SelectedPinNumber) == 0) ? "OK" : "";
                    }
                    UpdatePin();
                };
                Action errorAction = delegate ()
                {
                    UpdatePin();
                };
                CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
            }
        }
    }

    private void ButtonResetCount_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        byte[] secondPin = null;
        // secondPin is set for every known card type, not only PKCS15; a "CR" entry resets through
        // the challenge-response authentication PIN.
        if (CardInterface.CurrentCardType != null)
        {
            secondPin = PKCS15.GetRefData(model.SelectedPinDescription.StartsWith ("CR") ? CardInterface.CrAuthenticationPin : CardInterface.SelectedPinReferenceData);
        }
        PopupHandling.ShowGeneratePin(new()
        {
            IsCancelable = true,
            Title = model.SelectedPinDescription + " " + LanguageResource.General_Unlock,
            Label = model.SelectedPinDescription,
            MaxLength = 8,
            AllowedCharacters = "\ud800",   // 0x0D800 or 0x10000 means: Only digits, as many as given by MinLength
            Placeholder = LanguageResource.PinHandlingPage_ResetCount_Information,
            RequestedLength = 8,
            SpecificLength = false,
            WithConfirm = false,
        }, CheckResetCountResponse, secondPin);
    }

    private void CheckResetCountResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            if (CardReaderPool.AssumedPinPad)
            {
                // PKCS15 cards pass no extra reference byte; other card types pass byte 3 of the
                // selected PIN number.
                GenerateSecureEntryRequest request = CardInterface.PinPad_PIN_UnblockWithOldPin(PKCS15.GetRefData(model.SelectedPinDescription.StartsWith ("CR") ? CardInterface.CrAuthenticationPin : CardInterface.SelectedPinReferenceData), (CardInterface.CurrentCardType == CardType.PKCS15) ? null : new byte[] { CardInterface.SelectedPinNumber[3] });
                Action<byte[]> resultAction = delegate (byte[] response)
                {
                    PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                    if (CardInterface.CurrentCardType == CardType.PKCS15)
                    {
                        CardInterface.ResetPinRetryCount(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), out var success);
                        model.PinResetCountResult = success ? "OK" : "";
                    }
                    else
                    {
                        CardInterface.ResetPinRetryCount(out var success);
                        model.PinResetCountResult = success ? "OK" : "";
                    }
                    UpdatePin();
                };
                Action errorAction = delegate ()
                {
                    UpdatePin();
                };
                CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
            }
            else
            {
                if (CardInterface.CurrentCardType == CardType.PKCS15)
                {
                    CardInterface.ResetPinRetryCount(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), popupResponse.InputValue, out var success);
                    model.PinResetCountResult = success ? "OK" : "";
                }
                else
                {
                    // On cards other than PKCS15 the entered value is not sent; only the PIN
                    // number is passed.
                    CardInterface.ResetPinRetryCount(CardInterface.SelectedPinNumber, out var success);
                    model.PinResetCountResult = success ? "OK" : "";
                }
                UpdatePin();
            }
        }
        else if (popupResponse.Result == PopupResult.Help)
        {
            PopupHandling.ShowMessage(new()
            {
                IsCancelable = true,
                Title = LanguageResource.PinHandlingPage_Help_Title,
                Label = string.Format(LanguageResource.PinHandlingPage_ResetCount_Help, model.SelectedPinDescription),
            });
        }
    }

    private void ButtonPinInit_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        PopupHandling.ShowGeneratePin(new()
        {
            IsCancelable = true,
            Title = LanguageResource.PinHandlingPage_PinInit_Title,
            Label = model.SelectedPinDescription,
            MaxLength = 8,
            AllowedCharacters = "\ud800",   // 0x0D800 or 0x10000 means: Only digits, as many as given by MinLength
            Placeholder = LanguageResource.PinHandlingPage_PinInit_Information,
            RequestedLength = 8,
            SpecificLength = false,
            WithConfirm = false,
        }, CheckPinInitResponse);
    }

    private void CheckPinInitResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        if (popupResponse.Result == PopupResult.Ok)
        {
            if (CardReaderPool.AssumedPinPad)
            {
                GenerateSecureEntryRequest request = CardInterface.PinPad_PIN_InitWithNewPin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), popupResponse.InputValue);
                Action<byte[]> resultAction = delegate (byte[] response)
                {
                    PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
                    if (CardInterface.CurrentCardType == CardType.PKCS15)
                    {
                        CardInterface.InitializePin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), null, out var success);
                        // Initialization reports through PinResetCountResult, the same field as
                        // unblocking, so both show in one result slot.
                        model.PinResetCountResult = success ? "OK" : "";
                    }
                    else
                    {
                        CardInterface.InitializePin(CardInterface.SelectedPinNumber, null, out var success);
                        model.PinResetCountResult = success ? "OK" : "";
                    }
                    UpdatePin();
                };
                Action errorAction = delegate ()
                {
                    UpdatePin();
                };
                CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
            }
            else
            {
                if (CardInterface.CurrentCardType == CardType.PKCS15)
                {
                    CardInterface.InitializePin(PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), popupResponse.InputValue, PKCS15.GetRefData(model.Pkcs15Pins[model.SelectedPinIndex]), out var success);
                    model.PinResetCountResult = success ? "OK" : "";
                }
                else if (CardInterface.CurrentCardType == CardType.eHBA)
                {
                    // On eHBA cards the stored PUK acts as the authorization for the
                    // initialization.
                    CardInterface.InitializePin(CardInterface.SelectedPinNumber, CardInterface.CardInfo.HBA.PUK, popupResponse.InputValue, out var success);
                    if (success)
                    {
                        model.PinResetCountResult = "OK";
                    }
                    else if (CardInterface.LastCommandStatus.SW % 0x10 is < 1 or > 2)
                    {
                        CardInterface.CardInfo.HBA.PUK = null;
                        model.PinResetCountResult = "";
                    }
                    else
                    {
                        model.PinResetCountResult = "";
                    }
                }
                else
                {
                    CardInterface.InitializePin(CardInterface.SelectedPinNumber, popupResponse.InputValue, out var success);
                    model.PinResetCountResult = success ? "OK" : "";
                }
                UpdatePin();
            }
        }
        else if (popupResponse.Result == PopupResult.Help)
        {
            PopupHandling.ShowMessage(new()
            {
                IsCancelable = true,
                Title = LanguageResource.PinHandlingPage_Help_Title,
                Label = string.Format(LanguageResource.PinHandlingPage_PinInit_Help, model.SelectedPinDescription),
            });
        }
    }

    private void PickerPinUnlock_Changed(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        // The unlock button follows the chosen unlock method: challenge-response verification
        // needs CanVerifyCr, every other method needs CanUnblockSelectedPin.
        model.ButtonPinUnblockUnlockEnabled = (CardInterface.SelectedPinUnlockMethod == UnlockMethod.VerifyCr) ? CardInterface.CanVerifyCr : CardInterface.CanUnblockSelectedPin;
    }

    private void CheckPinResetResponse(PinPopupReturn popupResponse, EventArgs e)
    {
        if (popupResponse.Result == PopupResult.Help)
        {
            PopupHandling.ShowMessage(new()
            {
                IsCancelable = true,
                Title = LanguageResource.PinHandlingPage_Help_Title,
                Label = popupResponse.Result.ToString(),
            });
        }
    }

    private void ButtonCrKeyEnter_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        GenerateSecureEntryRequest request = CardInterface.PinPad_CR_Enter(model.SelectedCrKey);
        Action<byte[]> resultAction = delegate (byte[] response)
        {
            // As in the challenge-response verify path, the two trailing status bytes are dropped
            // and the hex string is wrapped every 32 characters.
            byte[] respOnly = new byte[response.Length - 2];
            Array.Copy(response, 0, respOnly, 0, respOnly.Length);
            CardInterface.CardInfo.LastCrKeyChallenge = respOnly;

            string cv = Utilities.ToHexString(respOnly);
            int pos = 0;
            while (pos < cv.Length)
            {
                if (pos + 32 < cv.Length)
                {
                    cv = cv[..(pos + 32)] + "\n" + cv[(pos + 32)..];
                    pos += 33;
                }
                else
                {
                    pos = cv.Length;
                }
            }

            PopupHandling.ShowMessage(new()
            {
                Title = LanguageResource.PinHandlingPage_CrKeyResult_Title,
                Label = cv,
            });
        };
        Action errorAction = delegate ()
        {
        };
        CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
    }

    private void CheckCrKeyEnterResponse(PinPopupReturn popupResponse, EventArgs e)
    {
    }

    private void ButtonCrKeyChange_Clicked(object sender, EventArgs e)
    {
        PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
        GenerateSecureEntryRequest request = CardInterface.PinPad_CR_Replace(model.SelectedCrKey);
        Action<byte[]> resultAction = delegate (byte[] response)
        {
            PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
            // The new key is entered on the PIN pad, so only the key reference is sent here.
            CardInterface.ChangeCrKey(model.SelectedCrKey, out var success);
            model.CrKeyChangeResult = success ? "OK" : "";
        };
        Action errorAction = delegate ()
        {
            PinHandlingViewModel model = BindingContext as PinHandlingViewModel;
            model.CrKeyChangeResult = "";
        };
        CardInterface.GetCardResponse(Channel.PinPad, request, resultAction, errorAction);
    }

    private void CheckCrKeyChangeResponse(bool popupResponse, EventArgs e)
    {
    }

    protected override void OnAppearing()
    {
        // Queued on the main thread because the icon handler changes controls.
        MainThread.BeginInvokeOnMainThread(delegate {
            UpdatePinIcon();
        });
    }

    protected override void OnDisappearing()
    {
        // Do nothing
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

    public partial class IconColorConverter : IValueConverter
    {
        public IconColorConverter() : base()
        {
        }
    }
}
