using CardManager.ViewModels;
using CardManager.Views.Popups;
using libASN1;
using libASN1AlgorithmIdentifier;
using libSmartCard;
using libSmartCard.PKCS11;
using libSmartCard.Utility;
using Microsoft.Maui.Controls;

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

        /// <summary>
        /// Popup for PIN login on a reader with its own PIN pad; it only binds the view model,
        /// since the PIN is never typed into the app.
        /// </summary>
        public LoginPinPadPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();

            Model = m;
        }
    }
}
