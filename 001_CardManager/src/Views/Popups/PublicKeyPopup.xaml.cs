/*
 * Shows a byte array as spaced hex in an editor and keeps the typed text in PublicKey. On each
 * change the text is stored without newlines. When the text without spaces and line breaks has a
 * positive even length, every character must be a hex digit; otherwise SetText drops the last
 * character and re-spaces the rest. OK signals AutoResetEvent and dismisses the popup.
 */
using System;
using System.Text;
using AppCultureLanguage;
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
        /// The edited key as hex text, without line breaks.
        /// </summary>
        public string PublicKey { get; private set; }

        /// <summary>
        /// The bytes are shown as hex, 64 characters a line (SetText respaces and the editor checks what is shown).
        /// </summary>
        public PublicKeyPopup(string l, byte[] d)
        {
            InitializeComponent();
            BindingContext = this;
            CultureItem.ActualCultureChanged += CultureLanguageChanged;

            Label = l;
            Data = SharedCore.StringByteArrayConverter.ByteArrayToHexString(d, " ", 64);
        }

        private void DataEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
            {
                PublicKey = "";
            }
            else
            {
                // Only "\n" is removed, so any "\r" and the spaces between bytes stay in
                // PublicKey.
                PublicKey = e.NewTextValue.Replace("\n", "");
            }

            if (sender is not Editor editor) return;

            string temp = editor.Text.Replace(" ", "");
            temp = temp.Replace("\r", "", StringComparison.Ordinal);
            temp = temp.Replace("\n", "", StringComparison.Ordinal);

            // Example: "0A 1" becomes "0A1", which is odd and is not checked yet. "0A 1G" becomes
            // "0A1G", which is even, so the 'G' triggers the trim below.
            if ((temp.Length <= 0) || (temp.Length % 2) != 0)
                return;

            for (int i = 0; i < temp.Length; i++)
            {
                bool bRes = Uri.IsHexDigit(temp[i]);
                if (bRes == false)
                {
                    // Only the final character is removed, wherever the invalid digit was. The
                    // loop stops after this one trim, and setting Text raises TextChanged again.
                    SetText(editor.Text.Substring(0,editor.Text.Length -1));
                    break;
                }
            }
        }

        private void SetText(string sTemp)
        {
            // The cursor is read before Text is replaced. If it was at the end of the input, it
            // moves to the end of the new text. Otherwise it goes just after the last space before
            // its old index, which is the start of that byte group.
            int iCursorPos = DataEditor.CursorPosition;
            DataEditor.Text = SharedCore.StringByteArrayConverter.HexStringAddSpaceEveryByte(sTemp, 64);
            if (iCursorPos == sTemp.Length)
                DataEditor.CursorPosition = DataEditor.Text.Length;
            else
            {
                int i = DataEditor.Text.Remove(iCursorPos).LastIndexOf(' ');
                DataEditor.CursorPosition = (i < 0) ? 0 : i + 1;
            }
        }

        private void ButtonOk_Clicked(object sender, EventArgs e)
        {
            AutoResetEvent.Set();
            Dismiss();
        }
    }
}
