using CardManager.ViewModels;
using SDS = libSmartCard.isoApplication.Application;

namespace CardManager.Views.Popups;

public partial class ResetPinPinPadPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set
        {
        }
    }

    public ResetPinPinPadPopup(PinHandlingViewModel m)
    {
        InitializeComponent();

        // ModalPinPopup refers to this popup.
        ModalPinPopup = this;
        BindingContext = this;
    }
}
