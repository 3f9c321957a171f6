/*
 * Shows the PIN-pad login form, bound to the given PinHandlingViewModel, and registers itself as
 * Instance.
 */
using CardManager.ViewModels;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LoginPinPadPopup : BasePopup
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

        public LoginPinPadPopup(PinHandlingViewModel m)
        {
            // Instance is set before InitializeComponent, so it refers to this popup while its
            // controls are being built.
            Instance = this;
            InitializeComponent();

            Model = m;
        }
    }
}
