using CardManager.ViewModels;

namespace CardManager.Views.Popups;

public partial class LoginPinPadPopup : BasePopup
{
	public LoginPinPadPopup(PinHandlingViewModel m)
	{
		InitializeComponent();
		// The popup binds to itself, not to the view model passed in.
		BindingContext = this;
		
	}
	
	public PinHandlingViewModel Model
	{
		set
		{
		}
	}
}
