/*
 * Popup with two 32-character entries bound to a PinHandlingViewModel. It closes with DefaultCr
 * upper-cased on OK, with an empty string when the entries do not yield Ok, and with null on
 * Cancel. Text changes recolor InfoLabel and toggle OK. Both entries share one look: editable
 * while focused and input-transparent otherwise.
 */
using CardManager.ViewModels;
using System;

namespace CardManager.Views.Popups;

public partial class ChangeCrKeyPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => this.BindingContext = value;
    }

    public ChangeCrKeyPopup(PinHandlingViewModel m)
    {
        InitializeComponent();
        Model = m;
    }

    private void ButtonOk_Clicked(object? sender, EventArgs e)
    {
        // Both entries run Entry() before DialogResult is read; an empty string, unlike Cancel's
        // null, tells the caller that OK was pressed without an Ok result.
        CREntry.Entry();
        CR2Entry.Entry();
        if (DialogResult == Results.Ok)
            Close(((PinHandlingViewModel)BindingContext!).DefaultCr.ToUpper());
        else
            Close("");
    }

    private void ButtonCancel_Clicked(object? sender, EventArgs e) => Close();

    private void Entry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // OK stays enabled with a red label while either entry is empty; it turns blue only when
        // both trimmed texts are exactly 32 characters, while for example 32 and 20 disables OK.
        if ((CREntry.Text?.Trim().Length ?? 0) == 0 || (CR2Entry.Text?.Trim().Length ?? 0) == 0)
        {
            PopupOkButton.IsEnabled = true;
            InfoLabel.TextColor = Color.FromArgb("#FF0000");
        }
        else if ((CREntry.Text?.Trim().Length ?? 0) == 32 && CREntry.Text != null && CREntry.Text.Trim() != "" && (CR2Entry.Text?.Trim().Length ?? 0) == 32 && CR2Entry.Text != null && CR2Entry.Text.Trim() != "")
        {
            PopupOkButton.IsEnabled = true;
            InfoLabel.TextColor = Color.FromArgb("#0000FF");
        }
        else
        {
            PopupOkButton.IsEnabled = false;
            InfoLabel.TextColor = Color.FromArgb("#FF0000");
        }
    }

    private void Entry_Focused(object? sender, FocusEventArgs e)
    {
        // Both entries are restyled together, whichever one raised the event.
        CREntry.AlwaysShowBorder = true;
        CREntry.Background = (Color)Application.Current!.Resources["popup_PrimarySolidBrush"];
        CR2Entry.AlwaysShowBorder = true;
        CR2Entry.Background = (Color)Application.Current!.Resources["popup_PrimarySolidBrush"];

        CREntry.InputTransparent = false;
        CR2Entry.InputTransparent = false;
    }

    private void Entry_Unfocused(object? sender, FocusEventArgs e)
    {
        CREntry.AlwaysShowBorder = false;
        CREntry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];
        CR2Entry.AlwaysShowBorder = false;
        CR2Entry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];

        CREntry.InputTransparent = true;
        CR2Entry.InputTransparent = true;
    }

    private void Loaded(object? sender, EventArgs e)
    {
        CREntry.Background = (Color)Application.Current!.Resources["popup_PrimarySolidBrush"];
        CR2Entry.Background = (Color)Application.Current!.Resources["popup_PrimarySolidBrush"];

        CREntry.InputTransparent = false;
        CR2Entry.InputTransparent = false;

        this.CREntry.Focus();
    }
}
