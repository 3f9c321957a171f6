/*
 * Collects a new PIN twice, checks its length against the model's limits and that both entries
 * match, and records OK or cancel in the model's flags. AutoResetEvent is signalled after the
 * flags are set, so a waiting caller can go on. The popup registers as ModalPinPopup and clears a
 * Border parent's content before it dismisses.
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
    public partial class ResetPinCRPopup : BasePopup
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

        public ResetPinCRPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();
            this.ModalPinPopup = this;

            Model = m;
        }
        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            // Limits are the selected PIN's lengths from the card, read on every click.
            int nMin = pinHandlingViewModel.PinLenMin;
            int nMax = pinHandlingViewModel.PinLenMax;

            // Every click starts by hiding both errors and setting both borders to gray, so only
            // this click's failure is shown.
            NewPinEntryError.IsVisible = false;
            NewPin2EntryError.IsVisible = false;
            NewPinEntryBorder.Stroke = Colors.Gray;
            NewPin2EntryBorder.Stroke = Colors.Gray;

            // Example with PinLenMin 6 and PinLenMax 8: "12345" fails here, "123456789" fails the
            // next branch, and "123456" retyped as "123457" fails the match check. Each failure
            // returns without setting the flags or signalling.
            if (pinHandlingViewModel.NewPin.Length < nMin)
            {
                NewPinEntryError.IsVisible = true;
                NewPinEntryError.Text = "please enter at least " + nMin.ToString() + " characters";
                NewPin2EntryError.Text = "";
                NewPinEntryBorder.Stroke = Colors.Red;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                NewPinEntry.Focus();
                return;
            }
            else if (pinHandlingViewModel.NewPin.Length > nMax)
            {
                NewPinEntryError.IsVisible = true;
                NewPinEntryError.Text = "maximum length " + nMax.ToString();
                NewPin2EntryError.Text = "";
                NewPinEntryBorder.Stroke = Colors.Red;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                NewPinEntry.Focus();
                return;
            }

            if (pinHandlingViewModel.NewPin != pinHandlingViewModel.NewPin2)
            {
                NewPin2EntryError.IsVisible = true;
                NewPin2EntryError.Text = "your new PIN and PIN retype do not match";
                NewPinEntryError.Text = "";
                NewPin2EntryBorder.Stroke = Colors.Red;
                NewPinEntryBorder.Stroke = Colors.Gray;
                NewPin2Entry.Focus();
                return;
            }

            pinHandlingViewModel.BCanceled = false;
            pinHandlingViewModel.BOkClicked = true;
            // The flags are written before the event is set, so the released caller reads OK.
            AutoResetEvent.Set();

            // A Border host has its content cleared, so this view is detached before dismissal.
            if (this.Parent is Border border)
                border.Content = null;
            Dismiss(true);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel also signals the event, so the caller tells the outcomes apart only by
            // BCanceled and BOkClicked.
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
        /// <summary>
        /// On load the errors are hidden and the borders are reset. The entries keep whatever text
        /// is bound to them.
        /// </summary>
        private void Loaded(object sender, EventArgs e)
        {
            NewPin2EntryError.IsVisible = false;
            NewPinEntryError.IsVisible = false;
            NewPinEntryBorder.Stroke = Colors.Gray;
            NewPin2EntryBorder.Stroke = Colors.Gray;
            NewPinEntry.Focus();
        }
    }
}
