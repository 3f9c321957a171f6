using System;
using System.Threading;
using System.Threading.Tasks;

namespace CardManager.Views.Popups;

/// <summary>
/// Base for all popups: after closing it releases its Content so the view tree can be collected.
/// </summary>
public class BasePopup : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>The popup opened last.</summary>
    public static BasePopup Instance { get; set; }
    /// <summary>The popup shown modally (an inline host's reference).</summary>
    public BasePopup ModalPinPopup { get; set; }
    /// <summary>Set when the popup is done, for a caller that waits on it.</summary>
    protected AutoResetEvent AutoResetEvent { get; } = new(false);
    /// <summary>Set by the popup's entries when OK is pressed (PopupEntry.Entry).</summary>
    public Results DialogResult { get; set; }

    /// <summary>Closes the popup with the result (the toolkit's former name of Close).</summary>
    public void Dismiss(object result = null) => Close(result);

    public BasePopup()
    {
        Closed += async (sender, e) =>
        {
            if (this.Content != null)
            {
                // The 400 ms delay gives the close animation time to finish; Content is checked
                // again because it may have changed while waiting.
                await Task.Delay(400);
                if (this.Content != null)
                    Content = null;
            }
        };
    }
}

/// <summary>What a popup's entries hold when OK is pressed: Ok when filled, Cancel when empty.</summary>
public enum Results { None, Ok, Cancel }
