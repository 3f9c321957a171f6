/*
 * Enumerates the control codes that report card, PIN, plug-in, progress and card-reload events,
 * with explicit values opening separate numbered blocks.
 */
using System.Windows.Forms;
using libSmartCard;

namespace libCustomUI
{
    /// <summary>
    /// An enumeration for possible user controls
    /// </summary>
    public enum ControlCode
    {
        CardRemoved,
        
        /// <summary>
        /// Members after an explicit value count up from it, so PinChange is 11 and PinWrongTry is
        /// 14.
        /// </summary>
        PinEntered = 10,
        PinChange,
        PinLocked,
        PinUnlocked,
        PinWrongTry,
        ReloadPlugIn = 20,
        PlugInStateChanged,
        ProgressStart = 40,
        ProgressEnd,
        PinPadStart,
        PinPadEnd,
        WaitCursorStart,
        WaitCursorEnd,
        PKCS15Installed = 50,
        ReloadCard = 60
    }
}
