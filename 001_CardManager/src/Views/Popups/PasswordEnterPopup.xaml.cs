/*
 * Asks for a password, prefilled with the given text, and closes with the entered string on OK or
 * with null on cancel.
 */
using System;
using Microsoft.Maui.Controls;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordEnterPopup : BasePopup
    {
        public string Text
        {
            set
            {

                PasswordEntry.Text = value;
            }
        }
        public PasswordEnterPopup(string t)
        {
            InitializeComponent();
            BindingContext = this;

            Text = t;
            PasswordEntry.Focus();
        }
        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            PasswordEntryBorder.Stroke = Colors.Gray;

            // Null or empty input is ignored silently: the popup stays open and no red border is
            // shown.
            if (PasswordEntry.Text == null)
            {
                return;
            }

            if (PasswordEntry.Text.Length == 0)
            {
                return;
            }


            // Text of 1 to 5 characters gets a red border and keeps the popup open. For example,
            // "abc" is rejected and "abcdef" closes the popup with that string.
            if (PasswordEntry.Text.Length < 6)
            {
                PasswordEntryBorder.Stroke = Colors.Red;
                PasswordEntry.Focus();
                return;
            }
            // Success closes with the password string, cancel with null.
            Close(PasswordEntry.Text);
        }

        private void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            Close(null);
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
        }
        private void Loaded(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }
    }
}
