/*
 * Shows the PIN-pad form of PIN initialization, bound to a PinHandlingViewModel, with the pad's OK
 * button wired to the popup's own OK command.
 */
using CardManager.ViewModels;


namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitPinPinPadPopup : BasePopup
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

        public InitPinPinPadPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();

            Model = m;

            // Both controls exist only after InitializeComponent, so this wiring must follow it.
            // The pad's OK then fires the same command and parameter as the popup button.
            pinPad.OkButton.Command = PopupOkButton.Command;
            pinPad.OkButton.CommandParameter = PopupOkButton.CommandParameter;

            // RePinDefault gets its own list built from PinDefault, so adding to or removing from
            // one list leaves the other unchanged. The ! assumes PinDefault is already set.
            pinPad.RePinDefault = pinPad.PinDefault!.ToList();
        }
    }
}
