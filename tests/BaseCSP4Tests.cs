using System;
using System.IO;
using System.Linq;
using CardManager;
using CardManager.Classes;
using CardManager.Constants;
using CardManager.ViewModels;
using CardManager.Views;
using libSmartCard;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using RegistryStandIn;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.BaseCSPTests;

namespace Security.Tests
{
    /// <summary>
    /// The Base CSP 4 page as the shell creates it, on the card stand-in's CSP application (card.profile, "issue 11")
    /// and the file-backed registry stand-in. No CSP driver is installed here.
    /// </summary>
    public class BaseCSP4Tests : IDisposable
    {
        /// <summary>
        /// Registry key the page reads and writes; the tests read values back from it with
        /// FileRegistry.GetValue.
        /// </summary>
        const string Gen4 = @"HKEY_LOCAL_MACHINE\SOFTWARE\CyteNo\CSP\VCARD\Gen4";
        /// <summary>
        /// A new Guid per instance gives each test its own file, because xUnit builds a new
        /// instance for every test.
        /// </summary>
        readonly string registry = Path.Combine(Path.GetTempPath(), "basecsp4-" + Guid.NewGuid() + ".reg");

        public BaseCSP4Tests()
        {
            // The variable is set before any page is shown, so registry reads and writes during
            // the test go to this file.
            Environment.SetEnvironmentVariable("CARDMANAGER_REGISTRY", registry);
            // Seeds KeyGen and TCOSCacheMode as strings and CacheMode as dword 3. The config
            // test's "[Key generation: True]", "[TCOS cache: False]", ": 3" and picker index 3 all
            // come from these values. LogLevel is absent, so the logging button starts as
            // "Logging: False".
            File.WriteAllText(registry, "[" + Gen4 + "]\n\"KeyGen\"=\"True\"\n\"TCOSCacheMode\"=\"False\"\n\"CacheMode\"=dword:00000003\n");
        }

        /// <summary>
        /// Only the file is removed; the environment variable keeps its value until the next test's
        /// constructor sets it again.
        /// </summary>
        public void Dispose() => File.Delete(registry);

        /// <summary>
        /// Opens the page and selects a submenu section by index: 0 config, 1 TSEC file, 2 map
        /// file, 3 file system, as the tests use them. The model is copied into a local because an
        /// out parameter cannot be captured by a lambda. GlobalIni is assigned before the section
        /// is selected, and both steps run on the dispatcher.
        /// </summary>
        static BaseCSP4 Show(int section, out BaseCSP4ViewModel model)
        {
            var page = (BaseCSP4)CardManagerHost.Show("BaseCSP4Item");
            var m = model = page.Model;
            Run(() => page.GlobalIni = Global.Instance);
            Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = m.Submenu[section]);
            return page;
        }

        /// <summary>Answers the confirmation popup the page shows with the button of this text.</summary>
        static void Answer(Page page, string button)
        {
            // The popup comes up asynchronously, so this polls for it for up to 15 seconds; Single
            // then fails if more than one is open.
            Assert.True(WaitFor(() => page.GetVisualTreeDescendants().OfType<PopupContainer>().Any()), "no popup");
            var popup = page.GetVisualTreeDescendants().OfType<PopupContainer>().Single();
            Run(() => ButtonOf(popup, button).SendClicked());
            // Waiting for the popup to close keeps the next Answer or button lookup from finding
            // this popup again.
            Assert.True(WaitFor(() => !page.GetVisualTreeDescendants().OfType<PopupContainer>().Any()), "popup still open");
        }

        [Fact]
        public void Config_ShowsRegistryAndCardConfigValuesAndTheTogglesChangeThem()
        {
            // Section 0 is the configuration view, opened here with the registry values from the
            // constructor.
            var page = Show(0, out var model);
            // opened (again, after the TSEC file) with neither PIN cache nor secure messaging: the first PIN option, the
            // logging, TCOS cache and key generation frames and no protocol frame
            model.CachePIN = model.IsSecureMessaging = model.IsCommandLine = false;
            // Selecting section 1 and then 0 again makes the page rebuild the config view with the
            // three flags just cleared.
            Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = model.Submenu[1]);
            Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = model.Submenu[0]);
            // With PIN caching off, the second PIN option (index 1) is the one selected.
            Assert.Equal(1, model.SelectedPinIndex);
            Assert.All(new[] { "LoggingFrame", "TcosCacheFrame", "KeyGenFrame" }, f => Assert.True(page.FindByName<View>(f).IsVisible, f));
            Assert.False(page.FindByName<View>("ProtocolFrame").IsVisible);
            var texts = CardManagerHost.Texts(page);
            Assert.Contains("[Key generation: True]", texts);
            Assert.Contains("[TCOS cache: False]", texts);
            // This page shows the cache mode as its raw number; BaseCSPTests sees mode names on
            // the other page.
            Assert.Contains(": 3", texts); // the cache mode row
            // The cache mode picker stays hidden while the TCOS cache is off; it appears after
            // that toggle is switched on.
            Assert.False(page.FindByName<Picker>("PickerCacheMode").IsVisible);
            // No CSP driver is installed, so the notification shows the missing-CSP string.
            Assert.Equal(CardManager.Properties.Strings.str_MissingCSP, page.FindByName<NotificationView>("NotificationView").Text);

            // Each toggle button's text carries its current value. Clicking flips the value and
            // writes it back in the same string form: "True" becomes "False".
            Run(() => ButtonOf(page, "Key generation: True").SendClicked());
            Assert.Equal("False", FileRegistry.GetValue(Gen4, "KeyGen"));
            Run(() => ButtonOf(page, "TCOS cache: False").SendClicked());
            Assert.Equal("True", FileRegistry.GetValue(Gen4, "TCOSCacheMode"));
            Assert.True(page.FindByName<Picker>("PickerCacheMode").IsVisible);
            Assert.Equal(3, page.FindByName<Picker>("PickerCacheMode").SelectedIndex);
            // Logging is a dword, not a string: switching it on writes LogLevel 4 even though the
            // value did not exist before.
            Run(() => ButtonOf(page, "Logging: False").SendClicked());
            Assert.Equal(4, FileRegistry.GetValue(Gen4, "LogLevel"));
            Assert.Contains("[Logging: True]", CardManagerHost.Texts(page));
            texts = CardManagerHost.Texts(page);
            Assert.Contains("[Key generation: False]", texts);
            // The log-level caption appearing once shows that the toggles refreshed the rows
            // instead of adding a second set.
            Assert.Equal(1, texts.Count(t => t == CardManager.Properties.Strings.str_CardCFSectionLogLevel)); // one set of rows after the changes

            // E003 after the confirmation: setup flags 01A6 (PIN pad, logging, cache mode 4, TCOS cache, key
            // generation), PIN cache mode 2, on the buttons and in the list
            File.WriteAllText(registry, "");
            // The registry file was emptied first, so the values shown after the E003 read and
            // confirmation can only come from the card.
            Run(() => ButtonOf(page, "Card configuration (E003)").SendClicked());
            Answer(page, "OK");
            Assert.True(WaitFor(() => CardManagerHost.Texts(page).Contains("[PIN pad: True]")));
            texts = CardManagerHost.Texts(page);
            Assert.Contains("[Logging: True]", texts);
            Assert.Contains("[Key generation: True]", texts);
            Assert.Contains("[TCOS cache: True]", texts);
            // MyValues in row order; the dashed entry separates the setup flags from the PIN cache
            // mode.
            Assert.Equal(new[] { "True", "True", "True", "True", "4", "------------", "2" }, model.CSPConfig.MyValues.Select(v => v.Value));
            Assert.DoesNotContain(": False", texts);
        }

        [Fact]
        public void CacheMode_PickingAModeHidesThePickerAndClearsTheCardsCache()
        {
            // Picking a mode clears a card file, so the card is reset before and after.
            FreshCard();
            try
            {
                var page = Show(0, out _);
                // Switching the TCOS cache on is what makes the cache mode picker visible.
                Run(() => ButtonOf(page, "TCOS cache: False").SendClicked());
                var picker = page.FindByName<Picker>("PickerCacheMode");
                // Setting SelectedIndex fires the picker's change handling, which hides the picker
                // and writes CacheMode 4.
                Run(() => picker.SelectedIndex = 4);
                Assert.False(picker.IsVisible);
                Assert.Equal(4, FileRegistry.GetValue(Gen4, "CacheMode"));
                // The card file 6000/6003 reads back as six zero bytes, so choosing a mode cleared
                // its content.
                Global.Instance.MyCard.SelectFilePath("6000/6003");
                Assert.Equal(new byte[6], Global.Instance.MyCard.readBinaryFile().Response); // cardcf was 010002000300
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void InitMscp_CreatesTheCspApplication()
        {
            FreshCard();
            try
            {
                var card = Global.Instance.MyCard;
                // Selecting 3F00 first puts the card at its root, so that 6000, the CSP
                // application, can be deleted there.
                card.SelectFileByID(new byte[] { 0x3F, 0x00 });
                Assert.True(card.deleteFile("6000").Success);
                var page = Show(0, out var model);
                // the flags that show the MSCP frame (ShowCSPConfig), then the config section again
                model.CachePIN = model.IsSecureMessaging = model.PreferMSE = model.PreferSCP03 = true;
                // Switching to section 1 and back reloads the config view with the flags just set.
                Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = model.Submenu[1]);
                Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = model.Submenu[0]);
                Run(() => ButtonOf(page, "Init MSCP").SendClicked());

                // Init MSCP leaves four container slots, none with a GUID.
                Assert.Equal(new[] { "", "", "", "" }, card.GetMiniDriverContainers().Select(c => c.Guid));
                // The page's file system list is refreshed with the four files the new application
                // holds.
                Assert.Equal(new[] { "6001", "6002", "6003", "6004" }, model.FileSystem.MyFileEntries.Select(f => f.MyID));
                card.SelectFilePath("6000/6004");
                Assert.Equal("6D73637000000000", card.readBinaryFile().ResponseHexString); // cardapps: "mscp"
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void TsecFile_ListsTheContainersAndChangesTheAssociatedKeyAndDeletes()
        {
            FreshCard();
            try
            {
                var page = Show(1, out var model);
                // Rows come from the profile: three key secret IDs and a fourth row with 00.
                var rows = model.TSECFile.ContainerData;
                Assert.Equal(new[] { "84", "85", "86", "00" }, rows.Select(r => r.SecretId));
                // In the profile, row 1's key is already associated with key 84.
                Assert.Equal("84", rows[1].AssociatedKeyContainer);
                Assert.Contains("Associated key: 84", CardManagerHost.Texts(page));

                // row 0 (key 84) is associated with row 1's key 85 after the confirmation
                Picker Picker() => page.GetVisualTreeDescendants().OfType<Picker>().Where(p => Shown(p) && p.Title == "Associated key").First();
                // Index 0 is "none" (see below), so index 1 picks key 85; the change takes effect
                // only after the popup is confirmed.
                Run(() => Picker().SelectedIndex = 1);
                Answer(page, "OK");
                Assert.Equal(0x85, Global.Instance.MyCard.GetMiniDriverContainers()[0].AssociatedKey);
                Assert.True(WaitFor(() => model.TSECFile.ContainerData[0].AssociatedKeyContainer == "85"));

                // both keys are now associated with each other: deleting is refused, the card is unchanged
                Run(() => ButtonOf(page, "Delete", 1).SendClicked());
                Answer(page, "OK");
                // The deletion was confirmed but refused, because the keys are associated with
                // each other; the container keeps its GUID.
                Assert.NotEqual("", Global.Instance.MyCard.GetMiniDriverContainers()[1].Guid);

                Run(() => Picker().SelectedIndex = 0); // none
                Answer(page, "OK");
                // With row 0's association cleared, the same delete on row 1 now goes through.
                Assert.Equal(0, Global.Instance.MyCard.GetMiniDriverContainers()[0].AssociatedKey);
                Run(() => ButtonOf(page, "Delete", 1).SendClicked());
                Answer(page, "OK");
                Assert.Equal("", Global.Instance.MyCard.GetMiniDriverContainers()[1].Guid);
                // The list refreshes asynchronously after the card changes, hence the polling.
                Assert.True(WaitFor(() => model.TSECFile.ContainerData[1].Name == ""));
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void MapFile_ReadsClearsAndMarksDefault()
        {
            FreshCard();
            try
            {
                var page = Show(2, out var model);
                // The GUID of the container in slot 1.
                Assert.Contains("{0C9E4D71-8A3B-4F26-B5D1-7E2A9C6F0B13}", CardManagerHost.Texts(page));
                // After "Mark default" on row 1, the first two values swap (3,1 becomes 1,3), so
                // the difference follows the default mark.
                Assert.Equal(new byte?[] { 3, 1, 0, 0 }, model.MapFile.ContainerData.Select(r => r.Flags));

                Run(() => ButtonOf(page, "Mark default", 1).SendClicked());
                Assert.True(Global.Instance.MyCard.GetMiniDriverContainers()[1].IsDefault);
                Assert.Equal(new byte?[] { 1, 3, 0, 0 }, model.MapFile.ContainerData.Select(r => r.Flags));

                // Clear empties only the page's list; the card keeps its map, so "Read map file"
                // fills the four rows again.
                Run(() => ButtonOf(page, "Clear").SendClicked());
                Assert.Empty(model.MapFile.ContainerData);
                Assert.DoesNotContain("{0C9E4D71-8A3B-4F26-B5D1-7E2A9C6F0B13}", CardManagerHost.Texts(page));
                Run(() => ButtonOf(page, "Read map file").SendClicked());
                Assert.Equal(4, model.MapFile.ContainerData.Count);
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void MapFile_ReadsTheMapOfTheChosenMode()
        {
            // This test only reads, so it does not reset the card.
            var page = Show(2, out var model);
            // FUSION: the map file joined with the TSEC file (key types); PERSO4: the map file's records alone
            Run(() => ButtonOf(page, "Read map file").SendClicked());
            Assert.Equal(new[] { "RSA", "EC", "RSA", "" }, model.MapFile.ContainerData.Select(r => r.KeyType));
            // This image button switches the map mode from FUSION to PERSO4.
            Run(() => page.FindByName<ImageButton>("MenuButtonMapFile").SendClicked());
            Assert.Equal(MapMode.PERSO4, model.MapModeStatus);
            Run(() => ButtonOf(page, "Read map file").SendClicked());
            Assert.Equal(new[] { "", "", "", "" }, model.MapFile.ContainerData.Select(r => r.KeyType));
            // In PERSO4 the rows have no key types but still carry sizes from the map file's
            // records.
            Assert.Equal(new int?[] { 2048, 256, 0, 0 }, model.MapFile.ContainerData.Select(r => r.Size));
        }

        [Fact]
        public void FileSystem_ListsShowsAndDeletesAFile()
        {
            FreshCard();
            try
            {
                var page = Show(3, out var model);
                // The CSP application holds seven elementary files, listed in this order.
                Assert.Equal(new[] { "6001", "6002", "6003", "6004", "C000", "C001", "C002" }, model.FileSystem.MyFileEntries.Select(f => f.MyID));
                Assert.All(model.FileSystem.MyFileEntries, f => Assert.Equal("EF", f.MyTag));

                // The fourth Show button is row 3, file 6004.
                Run(() => ButtonOf(page, "Show", 3).SendClicked());
                Assert.Equal("6D73637000000000", page.FindByName<Label>("FileDataLabel").Text); // cardapps: "mscp"

                // Index 6 is the last row, C002.
                Run(() => ButtonOf(page, "Delete", 6).SendClicked());
                Answer(page, "Cancel");
                Assert.Equal(7, model.FileSystem.MyFileEntries.Count);
                Run(() => ButtonOf(page, "Delete", 6).SendClicked());
                Answer(page, "OK");
                // Removal follows the confirmation asynchronously, so the count is polled.
                Assert.True(WaitFor(() => model.FileSystem.MyFileEntries.Count == 6));
                var card = Global.Instance.MyCard;
                // Checks the card itself by selecting the root and then the CSP application, not
                // by trusting the page's list.
                card.SelectFileByID(new byte[] { 0x3F, 0x00 });
                card.SelectFileByID(SmartCard.CspApplicationFID);
                Assert.DoesNotContain(card.GetFileEntriesForCurrentDF(), f => f.MyID == "C002");
            }
            finally { FreshCard(); }
        }
    }
}
