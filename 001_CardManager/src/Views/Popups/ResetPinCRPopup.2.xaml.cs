using AppCultureLanguage;
using CardManager.ViewModels;

namespace CardManager.Views.Popups;

public partial class ResetPinCRPopup : BasePopup
{
	public ResetPinCRPopup(PinHandlingViewModel m)
	{
		InitializeComponent();
		// ModalPinPopup refers to this popup; it binds to itself, not to the view model.
		this.ModalPinPopup = this;
		BindingContext = this;

        CultureItem.ActualCultureChanged += CultureLanguageChanged;

		// Focus goes to the new-PIN field.
		NewPinEntry.Focus();
	}

	public PinHandlingViewModel Model
	{
		set
		{
		}
	}

    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
		// The caller is released before the popup detaches from its Border host.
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

    private void Loaded(object sender, EventArgs e)
    {
    }
}
