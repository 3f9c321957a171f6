using System;
using System.Threading.Tasks;

namespace CardManager.Views.Popups;

/// <summary>
/// Base for all popups: after closing it releases its Content so the view tree can be collected.
/// </summary>
public class BasePopup : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>Set when the popup is done, for a caller that waits on it.</summary>
    protected AutoResetEvent AutoResetEvent { get; } = new(false);

    /// <summary>Closes the popup with the result (the toolkit's former name of Close).</summary>
    public void Dismiss(object result = null) => Close(result);

    public BasePopup()
    {
        Closed += async (b, __) =>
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
