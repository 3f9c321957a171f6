using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

#nullable enable

namespace CardManager.Classes
{
    /// <summary>
    /// Represents a notification with a color and a message.
    /// </summary>
    public partial class ErrorNotification
    {
        /// <summary>
        /// Displays the dismiss notification card page.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public static async Task ShowDismissNotificationCardPage(string messageColorHex, string message, MsgType messageType, CardPage cardPage, TimeSpan messageHideAfter, bool escapeFeeOnly)
        {
            // The text is split into its parts up front, with messageType and escapeFeeOnly passed
            // through unchanged to GetMessageParts.
            CustomMessageBody messageBody = GetMessageParts(message, messageType, escapeFeeOnly);
        }
    }
}
