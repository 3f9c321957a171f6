/*
 * Asks for a login PIN, checks its length against the model's limits, and reports the outcome
 * through the model's BOkClicked and BCanceled flags. Both buttons set the flags, then signal
 * AutoResetEvent so a waiting caller wakes with the outcome already recorded. Then the popup
 * detaches from a Border parent and dismisses. A failed check leaves the popup open and sends no
 * signal.
 */
using System;
using CardManager.ViewModels;
using Microsoft.Maui.Controls;
using CardManager.Classes;
using CommunityToolkit.Maui.Views;
using CardManager.Views.Popups;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPopup : BasePopup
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

        public LoginPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();
            // The popup registers itself as ModalPinPopup before the model is bound.
            this.ModalPinPopup = this;

            Model = m;
        }
        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            PinEntryError.IsVisible = false;
            PinEntryBorder.Stroke = Colors.Gray;

            // Bounds are the selected PIN's lengths from the card, read again on each click.
            int nMin = pinHandlingViewModel.PinLenMin;
            int nMax = pinHandlingViewModel.PinLenMax;

            // Example with PinLenMin 4 and PinLenMax 8: a 3-digit PIN fails here and a 9-digit PIN
            // fails the next branch. Neither sets the flags or signals, so the caller keeps
            // waiting.
            if (pinHandlingViewModel.Pin.Length < nMin)
            {
                PinEntryError.IsVisible = true;
                PinEntryError.Text = "please enter at least " + nMin.ToString() + " characters";
                PinEntryBorder.Stroke = Colors.Red;
                PinEntry.Focus();
                return;
            }
            else if (pinHandlingViewModel.Pin.Length > nMax)
            {
                PinEntryError.Text = "maximum length " + nMax.ToString();
                PinEntryError.IsVisible = true;
                PinEntryBorder.Stroke = Colors.Red;
                PinEntry.Focus();
                return;
            }

            pinHandlingViewModel.BCanceled = false;
            pinHandlingViewModel.BOkClicked = true;
            // This is set only after both flags are written, so the released caller reads their
            // final values.
            AutoResetEvent.Set();

            // When the popup is hosted inside a Border, that Border's content is cleared before
            // dismissal.
            if (this.Parent is Border border)
                border.Content = null;
            Dismiss(true);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            pinHandlingViewModel.BCanceled = true;
            pinHandlingViewModel.BOkClicked = false;

            AutoResetEvent.Set();

            if (this.Parent is Border border)
                border.Content = null;
            Dismiss(true);
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
        }
        private void Loaded(object sender, EventArgs e)
        {
            PinEntryError.IsVisible = false;
            PinEntry.Focus();
        }
    }
}
