/*
 * Tests the Settings page inside the MauiHost shell: its language picker and check boxes, and that
 * the choices reach the app's globals, libSmartCard, the shell and a settings file that a new
 * process reads. Each test instance points XDG_DATA_HOME at its own temporary folder in the
 * constructor. Dispose sets English and the default boxes again, then restores the variable and
 * deletes the folder, because the shell and its globals outlive a test. Text and Box find views by
 * StyleId and layout position, and view changes are dispatched through Ui.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Popups;
using libSmartCard;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Settings page as the shell creates it (stubs/MauiHost); the app's data folder (XDG_DATA_HOME) is a temporary
    /// folder, so its settings file is the test's own.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Resource keys, which the page's labels carry as StyleId. Box finds a check box through
        /// them.
        /// </summary>
        const string LockMenu = "SettingsPage_LockMenu", PinPad = "SettingsPage_UsePinPad", ExtendedLength = "SettingsPage_UseExtendedLength",
            Mscp = "SettingsPage_OnlyValidMSCPEntries", OnlineCheck = "SettingsPage_OnlineCheck_Title";
        /// <summary>
        /// Created per test instance, so each test gets a settings file of its own.
        /// </summary>
        readonly string data = Directory.CreateTempSubdirectory("cm-settings").FullName;
        /// <summary>
        /// Field initialisers run before the constructor changes the variable, so this keeps the
        /// value Dispose puts back.
        /// </summary>
        readonly string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public SettingsTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

        /// <summary>Back to English and the defaults, for the other tests of this process.</summary>
        public void Dispose()
        {
            var page = Page();
            Ui(() =>
            {
                // Language first, so later labels and tests see English.
                page.FindByName<Picker>("LanguagePicker").SelectedIndex = SettingsViewModel.ValidLanguages.IndexOf("en-GB");
                // Defaults: lock, PIN pad and MSCP off, with extended length and online check on.
                Box(page, LockMenu).IsChecked = Box(page, PinPad).IsChecked = Box(page, Mscp).IsChecked = false;
                Box(page, ExtendedLength).IsChecked = Box(page, OnlineCheck).IsChecked = true;
            });
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            // Deletes the folder together with the saved settings file.
            Directory.Delete(data, true);
        }

        static Settings Page() => (Settings)CardManagerHost.Show("SettingsItem");
        static void Ui(Action action) => HostDispatcher.Instance.Dispatch(action);
        /// <summary>
        /// Labels are matched on StyleId, the resource key, so the lookup works in any language.
        /// </summary>
        static Label Text(Page page, string key) => page.GetVisualTreeDescendants().OfType<Label>().Single(l => l.StyleId == key);

        /// <summary>The check box under the label with that resource key.</summary>
        static CheckBox Box(Page page, string key)
        {
            var layout = page.FindByName<VerticalStackLayout>("Layout");
            // The check box must be the layout child right after its label. Moving either one in
            // the page's layout breaks this lookup.
            return (CheckBox)layout.Children[layout.Children.IndexOf(Text(page, key)) + 1];
        }

        /// <summary>
        /// Returns null when no text popup is open, which tests use to check that none is.
        /// </summary>
        static TextPopup Popup(Page page) => page.GetVisualTreeDescendants().OfType<TextPopup>().SingleOrDefault();

        [Fact]
        public void Settings_ChangingTheLanguageChangesAPageTextAndAMenuTitle()
        {
            var page = Page();
            var menu = CardManagerHost.Shell.Items.Single(i => i.Route == "SettingsItem");
            var picker = page.FindByName<Picker>("LanguagePicker");
            // SelectedIndex is taken from ValidLanguages.IndexOf, so the picker's items must be in
            // that list's order.
            Assert.Equal(new[] { "English (United Kingdom)", "Deutsch (Deutschland)" }, picker.ItemsSource.Cast<string>());

            Ui(() => picker.SelectedIndex = SettingsViewModel.ValidLanguages.IndexOf("de-DE"));
            // German changes the label, the page title, and the flyout titles of this item and of
            // Home.
            Assert.Equal("Menü fixieren", Text(page, LockMenu).Text);
            Assert.Equal("Einstellungen", page.Title);
            Assert.Equal("Einstellungen", menu.Title);
            Assert.Equal("Startseite", CardManagerHost.Shell.Items.Single(i => i.Route == "HomeItem").Title);

            // Back to English, so the next checks and tests read English texts.
            Ui(() => picker.SelectedIndex = SettingsViewModel.ValidLanguages.IndexOf("en-GB"));
            Assert.Equal("Lock the menu", Text(page, LockMenu).Text);
            Assert.Equal("Settings", menu.Title);
        }

        [Fact]
        public void Settings_GermanReachesThePinPage()
        {
            // The language is set on the Settings page and then checked on a page the shell
            // creates afterwards.
            Ui(() => Page().FindByName<Picker>("LanguagePicker").SelectedIndex = SettingsViewModel.ValidLanguages.IndexOf("de-DE"));
            var pins = CardManagerHost.Show("PinHandlingItem");
            Assert.Equal("Entsperren (PIN gesperrt)", pins.FindByName<Label>("LabelPinLock").Text);
        }

        [Fact]
        public void Settings_EachCheckBoxChangesItsSettingAndTheSettingsSurviveARestart()
        {
            var page = Page();
            // Checked first, so that unchecking it below is a change, which opens the online-check
            // notice.
            Ui(() => Box(page, OnlineCheck).IsChecked = true);
            Ui(() =>
            {
                Box(page, LockMenu).IsChecked = Box(page, PinPad).IsChecked = Box(page, Mscp).IsChecked = true;
                Box(page, ExtendedLength).IsChecked = Box(page, OnlineCheck).IsChecked = false;
            });
            // Closes that notice, whose popup must have exactly one button.
            Ui(() => Popup(page).GetVisualTreeDescendants().OfType<Button>().Single().SendClicked());

            Assert.Equal(FlyoutBehavior.Locked, CardManagerHost.Shell.FlyoutBehavior);
            Assert.True(Global.AppGlobalSettings.UsePinPad);
            // The extended-length box drives SmartCard.ExtendedLength.
            Assert.False(SmartCard.ExtendedLength);
            Assert.True(Global.AppGlobalSettings.OnlyMSCPCerts);
            Assert.False(Global.AppGlobalSettings.OnlineCertCheck);
            // without extended length libSmartCard sends a long record by command chaining (CLA 10), as pcscd's APDU log shows
            var card = new CardFactory().GetSharedSmartCard("Virtual PCD 00 00");
            // 300 bytes is more than a short command can carry, which is 255 at most.
            byte[] record = Enumerable.Repeat((byte)0xA5, 300).ToArray();
            Assert.True(card.SelectApplicationbyAppID("D27600006601").Success);
            Assert.True(card.SelectFilebyID("C100").Success);
            Assert.True(card.appendRecord(record).Success);
            // The appended record reads back as record 4 with the same bytes, and is erased
            // afterwards.
            Assert.Equal(record, card.readRecord(4).Response);
            Assert.True(card.eraseRecord("4").Success);
            string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("VIRTUALCARD_PIDFILE")), "pcscd.log"));
            // With chaining, the first part has CLA 10 and FF, 255, data bytes. An extended
            // command would carry the length 00 01 2C, which is 300, and the log must not show it.
            Assert.Contains("APDU: 10 E2 00 00 FF A5 A5", log);
            Assert.DoesNotContain("APDU: 00 E2 00 00 00 01 2C A5", log);

            CardManagerHost.Show("HomeItem"); // leaving the page saves the settings
            // The file lands under the test's own data folder.
            Assert.True(File.Exists(Path.Combine(data, "CardManager", "settings.ini")));

            // a restart: the app started again in its own process shows the saved settings
            var psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "MauiHost"), "SettingsItem") { RedirectStandardOutput = true };
            // The new process inherits XDG_DATA_HOME, so it reads the file just saved, prints the
            // page and exits.
            using var host = Process.Start(psi);
            var shown = host.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).ToList();
            Assert.True(host.WaitForExit(60000));
            Assert.Equal(0, host.ExitCode);
            // In the printed output, each label line is followed by its box as [x] or [ ].
            string State(string label) => shown[shown.IndexOf(label) + 1];
            Assert.Equal("[x]", State("Lock the menu"));
            Assert.Equal("[x]", State("Use a PIN pad by default"));
            Assert.Equal("[ ]", State("Assume extended-length APDUs"));
            Assert.Equal("[x]", State("Show only valid MSCP entries"));
            Assert.Equal("[ ]", State("Online certificate check"));
        }

        [Fact]
        public void Settings_TurningTheOnlineCheckOffOpensTheNotice()
        {
            var page = Page();
            Ui(() => Box(page, OnlineCheck).IsChecked = true);
            // Checking the box opens no notice.
            Assert.Null(Popup(page));

            Ui(() => Box(page, OnlineCheck).IsChecked = false);

            // Unchecking opens a text popup with the notice.
            var popup = Popup(page);
            Assert.Equal("Online certificate check", popup.FindByName<Label>("LabelView").Text);
            Assert.Equal("Without the online check, revoked certificates are not recognised.", popup.FindByName<Editor>("TextEditor").Text);
            Ui(() => popup.GetVisualTreeDescendants().OfType<Button>().Single().SendClicked());
            // The popup's only button closes it.
            Assert.Null(Popup(page));
        }
    }
}
