using CardManager.ViewModels;
using SDS = libSmartCard.isoApplication.Application;

namespace CardManager.Views.Popups;

public partial class ResetPinPopup : BasePopup
{
	public PinHandlingViewModel Model
	{
		set
		{
		}
	}
    
    public int ResetPinMin
    {
        set
        {
        }
    }

    public int ResetPinMax
    {
        set
        {
        }
	}

	/// <summary>
	/// iMin and iMax are not stored here.
	/// </summary>
	public ResetPinPopup(PinHandlingViewModel m, int iMin, int iMax)
	{
		InitializeComponent();
		this.ModalPinPopup = this;
		BindingContext = this;
	}

    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
		// OK and Cancel both only set the event.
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
