/*
 * Shows a caption and a text in an editor, finding both controls by name. OK releases a caller
 * waiting on AutoResetEvent and then dismisses the popup.
 */
using System;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextPopup : BasePopup
    {
        public string Label
        {
            set
            {
                // FindByName returns null when no element has that name, so this setter would then
                // throw.
                this.FindByName<Microsoft.Maui.Controls.Label>("LabelView").Text = value;
            }
        }

        public string Text
        {
            set
            {
                this.FindByName<Editor>("TextEditor").Text = value;
            }
        }
        public TextPopup(string label, String text)
        {
            InitializeComponent();
            BindingContext = this;

            // The setters run after InitializeComponent because they need the named controls.
            Label = label;
            Text = text;
        }

        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            // The caller waiting on AutoResetEvent is released, then the popup closes.
            AutoResetEvent.Set();
            Dismiss();
        }
    }
}
