using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace CardManager;

/// <summary>
/// Busy bar that widens and narrows a BoxView in a loop. UiElement must be set before On, Off or
/// Toggle is called.
/// </summary>
public class PageActivityIndicator
{
    private uint pageWidth;
    public BoxView UiElement { set; private get; }
    private bool isAnimating = false;
    // Counts the loops started; the timer of an earlier loop, still pending after Off and On, starts nothing.
    private int loop;

    public PageActivityIndicator()
    {
        // The 4 units subtract a margin from the width. Call SetWidth once the real page width is
        // known.
        pageWidth = (uint)(new FlexLayout().Width - 4);
    }

    public void SetWidth(double width)
    {
        // For example, a width of 404 gives pageWidth 400, which caps the grow animation at 400.
        pageWidth = (uint)(width - 4);
    }

    public void On()
    {
        if (isAnimating)
        {
            // The running loop goes on; a second one would set the width alongside it.
            return;
        }              
        UiElement.IsVisible = true;
        startAnimation();
    }

    public void Off()
    {
        UiElement.IsVisible = false;
        stopAnimation();
    }

    public void Toggle()
    {
        if (UiElement.IsVisible)
        {
            Off();
        }
        else
        {
            On();
        }
    }

    private void startAnimation()
    {
        isAnimating = true;
        int current = ++loop;
        double minWidth = 10;
        // For example, pageWidth 400 gives maxWidth 100 for the timed pulse.
        double maxWidth = pageWidth / 4.0;

        growAnimation();

        // Fires once after one second, because the callback returns false. The grow/shrink chain
        // stops for the pulse, which grows and then goes back to normal; both animations are
        // committed on the page of the first window.
        Microsoft.Maui.Controls.Application.Current.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
        {
            if (!isAnimating || current != loop)
                return false;
            stopAnimation();
            isAnimating = true;
            new Microsoft.Maui.Controls.Animation(d => { UiElement.WidthRequest = d; }, minWidth, maxWidth).Commit(Microsoft.Maui.Controls.Application.Current.Windows[0].Page, String.Format("animation{0}", pageWidth), repeat: () => false, finished: delegate
            {
                new Microsoft.Maui.Controls.Animation(d => { UiElement.WidthRequest = d; }, maxWidth, minWidth).Commit(Microsoft.Maui.Controls.Application.Current.Windows[0].Page, "backToNormal", finished: delegate { 
                    // The loop runs again only while isAnimating is true. Off ends it at once.
                    if (isAnimating)
                        startAnimation();
                });
            });
            return false;
        });
    }

    private void stopAnimation()
    {
        // Running animations are aborted; their completion callbacks see the flag cleared and
        // start no new cycle.
        isAnimating = false;
        foreach (string name in new[] { "tt", "tt1", String.Format("animation{0}", pageWidth), "backToNormal" })
            Microsoft.Maui.Controls.Application.Current.Windows[0].Page.AbortAnimation(name);
    }

    private void growAnimation()
    {
        // Named "tt" on the page. Committing again under the same name replaces the running
        // animation with that name.
        new Microsoft.Maui.Controls.Animation(d => { UiElement.WidthRequest = d; }, 10, pageWidth, Easing.SpringIn).Commit(Microsoft.Maui.Controls.Application.Current.Windows[0].Page, "tt", rate: 10, finished: shrinkAnimation);
    }

    /// <summary>
    /// The first parameter is the final value of the grow animation, so the shrink begins where the
    /// grow ended.
    /// </summary>
    private void shrinkAnimation(double maxWidth, bool finished)
    {
        double minWidth = 10;
        new Microsoft.Maui.Controls.Animation(v => { UiElement.WidthRequest = v; }, maxWidth, minWidth, Easing.SpringIn).Commit(Microsoft.Maui.Controls.Application.Current.Windows[0].Page, "tt1", rate: 10, finished: delegate 
        {
            if (isAnimating)
                growAnimation();
        });
    }

    /// <summary>The tag of the button chosen in a popup this indicator showed (see PopupContainer).</summary>
    public event Action<string> TagSelected;

    /// <summary>Shows the popup over the current page; the tag it closes with goes to TagSelected.</summary>
    public async void ShowActivityIndicator(PopupContainer popup, object second = null, bool printchar = true, bool closeOnBackgroundTap = true)
    {
        var page = Shell.Current?.CurrentPage ?? Microsoft.Maui.Controls.Application.Current.Windows[0].Page;
        if (await page.ShowPopupAsync(popup) is string tag)
            TagSelected?.Invoke(tag);
    }
}
