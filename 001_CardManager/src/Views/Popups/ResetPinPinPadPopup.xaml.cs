/*
 * Shows the PIN-pad form of the PIN reset, bound to the given PinHandlingViewModel, and registers
 * itself as both Instance and ModalPinPopup.
 */
using CardManager.ViewModels;
using Microsoft.Maui.Controls;
using CardManager.Classes;
using CommunityToolkit.Maui.Views;
using CardManager.Views.Popups;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPinPinPadPopup : BasePopup
    {
        private PinHandlingViewModel pinHandlingViewModel;

        public PinHandlingViewModel Model
        {
            set
            {
                BindingContext = value;
                pinHandlingViewModel = value;
            }
        }

        public ResetPinPinPadPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();
            ModalPinPopup = this;

            // Setting Model assigns BindingContext and the field together, so the bindings and any
            // code see the same model.
            Model = m;
        }
    }
}
