using AppCultureLanguage;
using CardManager.ViewModels;

namespace CardManager.Views.Popups;

public partial class LoginPopup : BasePopup
{
	public LoginPopup(PinHandlingViewModel m)
	{
		InitializeComponent();
		// ModalPinPopup refers to this popup.
		this.ModalPinPopup = this;
		BindingContext = this;

        // The handler is never removed, so the culture event keeps this popup alive.
        CultureItem.ActualCultureChanged += CultureLanguageChanged;

        PinEntry.Focus();
	}

	public PinHandlingViewModel Model
	{
		set
		{
		}
	}


    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
		// The caller is released first, then the popup removes itself from its Border.
		AutoResetEvent.Set();

        if (this.Parent is Border border)
            border.Content = null;
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
		AutoResetEvent.Set();

		if (this.Parent is Border border)
			border.Content = null;
    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
    }

    private void Loaded(object? sender, EventArgs? e)
    {
    }
}
