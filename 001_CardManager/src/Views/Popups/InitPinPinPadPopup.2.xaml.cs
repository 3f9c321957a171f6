using CardManager.Classes;
using CardManager.ViewModels;

namespace CardManager.Views.Popups;

public partial class InitPinPinPadPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => BindingContext = value;
    }

    public InitPinPinPadPopup(PinHandlingViewModel m)
    {
        InitializeComponent();
        Model = m;

        // The pad's OK button runs the popup's OK command, and the confirmation PIN starts as a
        // copy of the PIN list.
        pinPad.OkButton.Command = PopupOkButton.Command;
        pinPad.OkButton.CommandParameter = PopupOkButton.CommandParameter;

        pinPad.RePinDefault = pinPad.PinDefault!.ToList();
    }
}
