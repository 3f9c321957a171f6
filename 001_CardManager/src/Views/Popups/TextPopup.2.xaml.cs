namespace CardManager.Views.Popups;

public partial class TextPopup : BasePopup
{
    public string Label
    {
        set
        {
        }
    }
	
    public string Text
    {
        set
        {
		}
	}

	/// <summary>
	/// label and text are not applied here.
	/// </summary>
	public TextPopup(string label, string text)
	{
		InitializeComponent();
		BindingContext = this;
    }

    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
		// The OK button only releases the caller.
		AutoResetEvent.Set();
    }
}
