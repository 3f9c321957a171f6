namespace CardManager.Views.Popups;

public partial class PasswordEnterPopup : BasePopup
{
	public string Text
	{
		set
		{
		}
	}

	public PasswordEnterPopup(string t)
	{
		InitializeComponent();
		// The popup is its own binding context.
		BindingContext = this;

		// Focus is requested in the constructor, before the popup is shown.
		PasswordEntry.Focus();
    }

    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
		// Both OK and Cancel only signal the caller, so the caller cannot tell them apart here.
		AutoResetEvent.Set();
    }

    private void ButtonCancel_Clicked(object sender, EventArgs e)
    {
		AutoResetEvent.Set();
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
