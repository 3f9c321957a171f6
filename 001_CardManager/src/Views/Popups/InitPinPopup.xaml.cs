/*
 * Collects a new PIN twice for initialization and closes only when it fits the view model's length
 * limits and both entries match. The model is both the BindingContext and the field the handlers
 * read, so the entries and the checks see the same NewPin and NewPin2. Loaded hides the errors and
 * clears the entries. The focus handlers switch both entries between an editable white look and an
 * input-transparent one on the popup background.
 */
using System;
using System.Linq;
using CardManager.ViewModels;
using Microsoft.Maui.Controls;
using CardManager.Classes;
using CommunityToolkit.Maui.Views;
using CardManager.Views.Popups;


namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitPinPopup : BasePopup
    {
        private PinHandlingViewModel pinHandlingViewModel;

        public PinHandlingViewModel Model
        {
            set
            {
                // Both are set together because the XAML bindings use BindingContext while the
                // click handler reads the field.
                BindingContext = value;
                pinHandlingViewModel = value;
            }
         }

        public InitPinPopup(PinHandlingViewModel m)
        {
            Instance = this;
            InitializeComponent();

            Model = m;
        }
        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            // Entry() runs on each field before the model's PIN values are read below.
            if (NewPinEntry != null)
                NewPinEntry!.Entry();
            NewPin2Entry!.Entry();

            // Limits are the selected PIN's lengths from the card, read at click time.
            int nMin = pinHandlingViewModel.PinLenMin;
            int nMax = pinHandlingViewModel.PinLenMax;

            // Each click first hides both errors and sets both borders to gray, so only this
            // click's failure is shown.
            NewPinEntryError.IsVisible = false;
            NewPin2EntryError.IsVisible = false;
            NewPinEntryBorder.Stroke = Colors.Gray;
            NewPin2EntryBorder.Stroke = Colors.Gray;

            // The checks run in order (too short, too long, mismatch), and each returns at the
            // first failure without touching the flags. Example with PinLenMin 6 and PinLenMax 8:
            // a 5-character PIN shows "at least 6", a 9-character PIN shows "maximum length 8",
            // and "123456" retyped as "123457" shows the mismatch error.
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

            // This is ordinal string equality, so the retype must match exactly, including case.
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

            // The flags record OK before the popup closes, so the opener reads the outcome from
            // the model.
            pinHandlingViewModel.BCanceled = false;
            pinHandlingViewModel.BOkClicked = true;
            // The result is an array built from the model's PinDefault only when DialogResult is
            // Ok. Otherwise the popup closes with null, even though validation passed.
            if (DialogResult == Results.Ok)
                Close(((PinHandlingViewModel)BindingContext!).PinDefault!.ToArray());
            else
                Close(null);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel skips validation, marks the model as cancelled and closes without a result
            // value.
            pinHandlingViewModel.BCanceled = true;
            pinHandlingViewModel.BOkClicked = false;

            Close();
        }

        /// <summary>
        /// Focus on either entry makes both entries editable and white, not only the one that
        /// received focus.
        /// </summary>
        private void Entry_Focused(object? sender, FocusEventArgs e)
        {
            if (NewPinEntry != null)
            {
                NewPinEntry.AlwaysShowBorder = true;
                NewPinEntry.Background = Colors.White;
                NewPinEntry.InputTransparent = false;
            }
            if (NewPin2Entry != null)
            {
                NewPin2Entry.AlwaysShowBorder = true;
                NewPin2Entry.Background = Colors.White;
                NewPin2Entry.InputTransparent = false;
            }
        }

        private void Entry_Unfocused(object? sender, FocusEventArgs e)
        {
            if (NewPinEntry != null)
            {
                NewPinEntry.AlwaysShowBorder = false;
                // The resource must exist and hold a Color, or the lookup or the cast throws.
                // While InputTransparent is true, the entry does not take input.
                NewPinEntry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];
                NewPinEntry.InputTransparent = true;
            }
            if (NewPin2Entry != null)
            {
                NewPin2Entry.AlwaysShowBorder = false;
                NewPin2Entry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];
                NewPin2Entry.InputTransparent = true;
            }
        }
        private void Loaded(object sender, EventArgs e)
        {
            // The error state is reset each time the popup loads.
            NewPin2EntryError.IsVisible = false;
            NewPinEntryError.IsVisible = false;
            NewPin2EntryBorder.Stroke = Colors.Gray;
            NewPinEntryBorder.Stroke = Colors.Gray;
            // Entries are cleared before focus goes to the first one.
            ((PinHandlingViewModel)BindingContext!).ClearPinEntries(false, NewPinEntry, NewPin2Entry);
            NewPinEntry.Focus();
        }
    }
}
