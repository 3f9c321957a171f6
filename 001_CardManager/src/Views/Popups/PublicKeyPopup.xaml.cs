using System;
using System.Text;
using CardManager.Classes;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace CardManager.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicKeyPopup : BasePopup
    {
        public string Label
        {
            set
            {
            }
        }

        public string Data
        {
            set
            {
                SetText(value);
            }
        }
        /// <summary>
        /// The bytes are formatted by Data2fancyText and decoded with the platform default encoding
        /// before being shown.
        /// </summary>
        public PublicKeyPopup(string l, byte[] d)
        {
            InitializeComponent();

            Label = l;
            byte[] b = Data2fancyText(d,true);
            String sTemp = System.Text.Encoding.Default.GetString(b);
            Data = sTemp;
        }

        /// <summary>
        /// PublicKey holds the editor text with line breaks removed, and an empty string when the
        /// text is null.
        /// </summary>
        private void DataEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
            {
                PublicKey = "";
            }
            else
            {
                PublicKey = e.NewTextValue.Replace("\n", "");
            }
        }

        private void SetText(String sTemp)
        {
            DataEditor.Text = sTemp;
        }

        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
