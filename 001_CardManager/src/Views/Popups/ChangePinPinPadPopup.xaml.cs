/*
 * Pin pad popup bound to a PinHandlingViewModel; the pad's own OK button runs the popup OK
 * button's command.
 */
using CardManager.ViewModels;
using System.Linq;

namespace CardManager.Views.Popups;

public partial class ChangePinPinPadPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => BindingContext = value;
    }

    public ChangePinPinPadPopup(PinHandlingViewModel m)
    {
        InitializeComponent();
        Model = m;

        // Copies the command values present at this point; later changes to PopupOkButton.Command
        // are not carried over.
        pinPad.OkButton.Command = PopupOkButton.Command;
        pinPad.OkButton.CommandParameter = PopupOkButton.CommandParameter;

        // ToList gives RePinDefault its own list of PinDefault's current digits.
        pinPad.RePinDefault = pinPad.PinDefault!.ToList();
    }
}
