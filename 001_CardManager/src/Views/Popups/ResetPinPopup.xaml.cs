/*
 * Asks for the reset PIN and a new PIN twice. The reset PIN is checked against bounds from the
 * opener, and the new PIN against the model's limits and its retype. OK or cancel is reported
 * through the model's flags, and both buttons set AutoResetEvent only afterwards, so a waiting
 * caller wakes with the outcome already recorded. Loaded resets the error display and puts focus
 * on the reset PIN entry.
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
    public partial class ResetPinPopup : BasePopup
    {
        private PinHandlingViewModel pinHandlingViewModel;
        /// <summary>
        /// These bounds apply only to the reset PIN. They are set through ResetPinMin and
        /// ResetPinMax from the constructor.
        /// </summary>
        private int resetPinMin, resetPinMax;

        public PinHandlingViewModel Model
        {
            set
            {
                BindingContext = value;
                pinHandlingViewModel = value;
            }
         }

        public int ResetPinMin
        {
            set
            {
                resetPinMin = value;
            }
         }

        public int ResetPinMax
        {
            set
            {
                resetPinMax = value;
                // The entry's MaxLength follows the upper bound, so longer input is cut off while
                // typing. The lower bound has no such limit and is checked only on OK.
                ResetPinEntry.MaxLength = resetPinMax;
            }
        }
        /// <summary>
        /// iMin and iMax bound the reset PIN; the new PIN is checked against the selected PIN's
        /// lengths from the card.
        /// </summary>
        public ResetPinPopup(PinHandlingViewModel m, int iMin, int iMax)
        {
            Instance = this;
            InitializeComponent();
            this.ModalPinPopup = this;

            Model = m;
            ResetPinMin = iMin;
            // This must come after InitializeComponent, because its setter uses ResetPinEntry.
            ResetPinMax = iMax;

        }
        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            int nMin = pinHandlingViewModel.PinLenMin;
            int nMax = pinHandlingViewModel.PinLenMax;

            // Every click starts from a clean state: all three errors hidden and all borders gray.
            ResetPinEntryError.IsVisible = false;
            NewPinEntryError.IsVisible = false;
            NewPin2EntryError.IsVisible = false;
            ResetPinEntryBorder.Stroke = Colors.Gray;
            NewPinEntryBorder.Stroke = Colors.Gray;
            NewPin2EntryBorder.Stroke = Colors.Gray;


            // The reset PIN (PUK) has its own range, given by the opener.
            if (pinHandlingViewModel.ResetPin.Length < resetPinMin)
            {
                ResetPinEntryError.IsVisible = true;
                ResetPinEntryError.Text = "please enter at least " + resetPinMin.ToString() + " characters";
                NewPinEntryError.Text = "";
                NewPin2EntryError.Text = "";
                ResetPinEntryBorder.Stroke = Colors.Red;
                NewPinEntryBorder.Stroke = Colors.Gray;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                ResetPinEntry.Focus();
                return;
            }
            else if (pinHandlingViewModel.ResetPin.Length > resetPinMax)
            {
                ResetPinEntryError.IsVisible = true;
                ResetPinEntryError.Text = "maximum length " + resetPinMax.ToString();
                NewPinEntryError.Text = "";
                NewPin2EntryError.Text = "";
                ResetPinEntryBorder.Stroke = Colors.Red;
                NewPinEntryBorder.Stroke = Colors.Gray;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                ResetPinEntry.Focus();
                return;
            }

            // The new PIN is checked only after the reset PIN passes. Example with reset bounds 8
            // to 8 and PinLenMin 6, PinLenMax 8: reset PIN "12345678" passes, new PIN "1234" fails
            // here, and new PIN "123456" goes on to the match check.
            if (pinHandlingViewModel.NewPin.Length < nMin)
            {
                NewPinEntryError.IsVisible = true;
                NewPinEntryError.Text = "please enter at least " + nMin.ToString() + " characters";
                ResetPinEntryError.Text = "";
                NewPin2EntryError.Text = "";
                ResetPinEntryBorder.Stroke = Colors.Gray;
                NewPinEntryBorder.Stroke = Colors.Red;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                NewPinEntry.Focus();
                return;
            }
            else if (pinHandlingViewModel.NewPin.Length > nMax)
            {
                NewPinEntryError.IsVisible = true;
                NewPinEntryError.Text = "maximum length " + nMax.ToString();
                ResetPinEntryError.Text = "";
                NewPin2EntryError.Text = "";
                ResetPinEntryBorder.Stroke = Colors.Gray;
                NewPinEntryBorder.Stroke = Colors.Red;
                NewPin2EntryBorder.Stroke = Colors.Gray;
                NewPinEntry.Focus();
                return;
            }

            // On a mismatch both new-PIN borders turn red and all three error labels become
            // visible. The first two are given empty text.
            if (pinHandlingViewModel.NewPin != pinHandlingViewModel.NewPin2)
            {
                ResetPinEntryError.Text = "";
                ResetPinEntryError.IsVisible = true;
                NewPinEntryError.Text = "";
                NewPinEntryError.IsVisible = true;
                NewPin2EntryError.IsVisible = true;
                NewPin2EntryError.Text = "your new PIN and PIN retype do not match";
                ResetPinEntryBorder.Stroke = Colors.Gray;
                NewPinEntryBorder.Stroke = Colors.Red;
                NewPin2EntryBorder.Stroke = Colors.Red;
                NewPin2Entry.Focus();
                return;
            }

            // The flags are set before the signal, so the released caller reads OK. The popup is
            // then dismissed with true.
            pinHandlingViewModel.BCanceled = false;
            pinHandlingViewModel.BOkClicked = true;
            AutoResetEvent.Set();
            Dismiss(true);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel skips validation completely and still signals AutoResetEvent.
            pinHandlingViewModel.BCanceled = true;
            pinHandlingViewModel.BOkClicked = false;

            AutoResetEvent.Set();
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
            NewPin2EntryError.IsVisible = false;
            NewPinEntryError.IsVisible = false;
            ResetPinEntryError.IsVisible = false;

            NewPinEntryBorder.Stroke = Colors.Gray;
            NewPin2EntryBorder.Stroke = Colors.Gray;
            ResetPinEntryBorder.Stroke = Colors.Gray;

            // Focus starts on the reset PIN entry, the first field that is validated.
            ResetPinEntry.Focus();
        }
    }
}
