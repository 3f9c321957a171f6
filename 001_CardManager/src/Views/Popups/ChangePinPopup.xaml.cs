/*
 * Popup with old, new and repeated PIN entries on a PinHandlingViewModel; OK closes with a
 * PinDataPair built from the view model, otherwise with null. The focus handlers style every entry
 * that exists. Loaded passes the entries to the view model's ClearPinEntries, then focuses the
 * first one present.
 */
using CardManager.ViewModels;
using System;

namespace CardManager.Views.Popups;

public partial class ChangePinPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => BindingContext = value;
    }

    public ChangePinPopup(PinHandlingViewModel m)
    {
        InitializeComponent();
        Model = m;
    }

    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
        // Entry() is called only when all three entries exist; otherwise DialogResult keeps
        // whatever value it already had.
        if (OldPinEntry == null || NewPinEntry == null || NewPin2Entry == null) { } else {
            OldPinEntry.Entry();
            NewPinEntry.Entry();
            NewPin2Entry.Entry();
        }
        if (DialogResult == Results.Ok)
        {
            // OldPin comes from PinDefault and NewPin from RePinDefault; ToArray creates new
            // arrays, so later edits to the view model's lists do not change the returned pair.
            PinDataPair ret = new() {
                OldPin = ((PinHandlingViewModel)BindingContext!).PinDefault!.ToArray(),
                NewPin = ((PinHandlingViewModel)BindingContext).RePinDefault!.ToArray()
            };
            Close(ret);
        }
        else
            Close(null);
    }

    private void ButtonCancel_Clicked(object? sender, EventArgs e) => Close();

    /// <summary>
    /// Every present entry becomes editable with a white background, not just the sender, and
    /// Entry_Unfocused reverses this for all of them.
    /// </summary>
    private void Entry_Focused(object? sender, FocusEventArgs e)
    {
        if (OldPinEntry != null)
        {
            OldPinEntry.AlwaysShowBorder = true;
            OldPinEntry.Background = Colors.White;
            OldPinEntry.InputTransparent = false;
        }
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
        if (OldPinEntry != null)
        {
            OldPinEntry.AlwaysShowBorder = false;
            OldPinEntry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];
            OldPinEntry.InputTransparent = true;
        }
        if (NewPinEntry != null)
        {
            NewPinEntry.AlwaysShowBorder = false;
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

    private void Loaded(object? sender, EventArgs e)
    {
        // Only OldPinEntry is made editable here, matching the focus it receives first below.
        if (OldPinEntry != null)
        {
            OldPinEntry.Background = Colors.White;
            OldPinEntry.InputTransparent = false;
        }

        ((PinHandlingViewModel)BindingContext!).ClearPinEntries(false, OldPinEntry, NewPinEntry, NewPin2Entry);
        // Focus goes to the first present entry in the order old, new, repeated; if OldPinEntry is
        // missing, NewPinEntry gets it.
        if (OldPinEntry != null)
            OldPinEntry.Focus();
        else if (NewPinEntry != null)
            NewPinEntry.Focus();
        else if (NewPin2Entry != null)
            NewPin2Entry.Focus();
    }
}
