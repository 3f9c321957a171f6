/*
 * Popup that asks for one 32-character value on a PinHandlingViewModel and, on OK, closes with the
 * view model's DefaultCr upper-cased, or with null when DialogResult is not Ok. Cancel closes with
 * no result. Typing recolors InfoLabel and enables or disables OK. Focus switches the entry
 * between an editable white look and an input-transparent, resource-colored one, and Loaded
 * focuses it when the popup opens.
 */
using CardManager.ViewModels;
using CommunityToolkit.Maui.Core;
using System;

namespace CardManager.Views.Popups;

public partial class AuthenticateCRPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => this.BindingContext = value;
    }

    /// <summary>
    /// The border stays visible only when not resetting by CR; the focus handlers later override
    /// this.
    /// </summary>
    public bool IsResetByCr { set => CREntry.AlwaysShowBorder = !value; }

    public AuthenticateCRPopup(PinHandlingViewModel m, bool isResetByCr = false)
    {
        InitializeComponent();
        Model = m;
        IsResetByCr = isResetByCr;
    }

    private void ButtonOk_Clicked(object? sender, EventArgs e)
    {
        // Entry() sets DialogResult, which decides the result read next; when it is not Ok the
        // popup closes with null.
        CREntry.Entry();
        if (DialogResult == Results.Ok)
            Close(((PinHandlingViewModel)BindingContext!).DefaultCr.ToUpper());
        else
            Close(null);
    }

    private void ButtonCancel_Clicked(object? sender, EventArgs e) => Close();

    private void Entry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Empty or whitespace-only text keeps OK enabled with a red label; exactly 32 trimmed
        // characters enables it with a blue label; any other length, for example 31, disables OK.
        if ((CREntry.Text?.Trim().Length ?? 0) == 0)
        {
            PopupOkButton.IsEnabled = true;
            InfoLabel.TextColor = Color.FromArgb("#FF0000");
        }
        else if ((CREntry.Text?.Trim().Length ?? 0) == 32 && CREntry.Text != null && CREntry.Text.Trim() != "")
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
        CREntry.AlwaysShowBorder = true;
        CREntry.Background = Colors.White;
        CREntry.InputTransparent = false;
    }

    private void Entry_Unfocused(object? sender, FocusEventArgs e)
    {
        CREntry.AlwaysShowBorder = false;
        CREntry.Background = (Color)Application.Current!.Resources["popup_PrimaryBackground"];
        CREntry.InputTransparent = true;
    }

    private void Loaded(object? sender, EventArgs e)
    {
        CREntry.Background = Colors.White;
        CREntry.InputTransparent = false;
        this.CREntry.Focus();
    }
}
