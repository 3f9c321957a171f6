/*
 * Declares what a custom user interface provides: title, help and version details, language
 * choices, the info, start and terms forms plus a start screen, and PIN pad and access-control
 * settings. setVersionInformation and updateLanguage push version data and a new language into it.
 */
using System.Windows.Forms;
using libSmartCard;

namespace libCustomUI
{
    public interface ICustomUI
    {
        string Title { get; }
        string TitleNotifier { get; }
        string HelpDocument { get; }
        VersionType Versiontype { get; }
        int MajorVersion { get; }
        int MinorVersion { get; }
        Languages preferredLanguage{get; }
        Languages[] supportedLanguages { get; }

        Form getInfoForm();
        Form getNotifierInfoForm();
        Form getSupportInfoForm();

        Form getStartForm();
        Form getAGBForm();
        UserControl getStartScreen();

        /// <summary>
        /// Get a value indicating if the PinPad should be used by default.
        /// </summary>
        bool PinPadDefaultUse { get; set; }

        bool PinPadCanEdit { get; }

        bool useAccessControl { get; }

        void setVersionInformation(VersionInformation v);
        void updateLanguage(Languages l);
    }
}
