using CardManager.ViewModels;
using System;
using System.Linq;

namespace CardManager.Views.Popups;

public partial class InitPinPopup : BasePopup
{
    public PinHandlingViewModel Model
    {
        set => BindingContext = value;
    }

    public InitPinPopup(PinHandlingViewModel m)
    {
        InitializeComponent();
        Model = m;
    }

    /// <summary>
    /// NewPinEntry is checked for null but NewPin2Entry is not. The returned PIN comes from
    /// PinDefault.
    /// </summary>
    private void ButtonOk_Clicked(object sender, EventArgs e)
    {
        if (NewPinEntry != null)
            NewPinEntry!.Entry();
        NewPin2Entry!.Entry();

        if (DialogResult == Results.Ok)
            Close(((PinHandlingViewModel)BindingContext!).PinDefault!.ToArray());
        else
            Close(null);
    }

    private void ButtonCancel_Clicked(object? sender, EventArgs e) => Close();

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

    /// <summary>
    /// Entries are cleared before focus goes to the first one present.
    /// </summary>
    private void Loaded(object? sender, EventArgs e)
    {
        ((PinHandlingViewModel)BindingContext!).ClearPinEntries(false, NewPinEntry, NewPin2Entry);

        if (NewPinEntry != null)
            NewPinEntry.Focus();
        else if (NewPin2Entry != null)
            NewPin2Entry.Focus();
    }
}
