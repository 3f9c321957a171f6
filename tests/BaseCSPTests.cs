using System;
using System.IO;
using System.Linq;
using System.Threading;
using CardManager;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Popups;
using libSmartCard;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using RegistryStandIn;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Base CSP page as the shell creates it, on the card stand-in's CSP application (card.profile, "issue 11":
    /// slot 0 default RSA container with certificate, slot 1 EC container associated with key 84, slot 2 free) and the
    /// file-backed registry stand-in (a fresh .reg file per test). No CSP driver is installed here.
    /// </summary>
    public class BaseCSPTests : IDisposable
    {
        /// <summary>
        /// Registry key the page reads and writes; tests read values back from it with
        /// FileRegistry.GetValue.
        /// </summary>
        const string Gen4 = @"HKEY_LOCAL_MACHINE\SOFTWARE\CyteNo\CSP\VCARD\Gen4";
        /// <summary>
        /// A new Guid per test instance keeps each test's registry file apart.
        /// </summary>
        readonly string registry = Path.Combine(Path.GetTempPath(), "basecsp-" + Guid.NewGuid() + ".reg");

        public BaseCSPTests()
        {
            // The variable is set before any page is shown, so the page reads and writes this
            // file.
            Environment.SetEnvironmentVariable("CARDMANAGER_REGISTRY", registry);
            // The file starts with the .reg header line and seeds LogLevel 4, CacheMode 2 and
            // GlobalachPinMode 3. These produce "[Logging: True]", ": TCOS3_EXACT_CACHE", ":
            // SMART" and picker index 2 in the config test.
            File.WriteAllText(registry, "Windows Registry Editor Version 5.00\n\n[" + Gen4 + "]\n\"LogLevel\"=dword:00000004\n\"CacheMode\"=dword:00000002\n\"GlobalachPinMode\"=dword:00000003\n");
        }

        /// <summary>
        /// Deletes only the file; the environment variable is overwritten by the next constructor.
        /// </summary>
        public void Dispose() => File.Delete(registry);

        /// <summary>A fresh card (the profile's state) that Global has picked up.</summary>
        internal static void FreshCard()
        {
            CardStandIn.Restart();
            // Ready means exactly two containers with a GUID, as in the profile. If MyCard is
            // still null, ?. yields null and null == 2 is false. An exception from a card that is
            // not yet readable also counts as not ready.
            Assert.True(WaitFor(() => { try { return Global.Instance.MyCard?.GetContainerInfo().Count(c => c.Guid != "") == 2; } catch { return false; } }), "card not picked up");
        }

        internal static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            // Polls every 100 ms, so the default 15 seconds allows 150 checks.
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            // A last check after the loop means a condition that turns true right at the timeout
            // still passes.
            return condition();
        }

        /// <summary>
        /// Every UI change in these tests goes through the host's dispatcher instead of running on
        /// the test thread.
        /// </summary>
        internal static void Run(Action a) => HostDispatcher.Instance.Dispatch(a);

        /// <summary>The visible button (it and its parents) with this text, the index-th of them.</summary>
        internal static Button ButtonOf(Element root, string text, int index = 0) =>
            root.GetVisualTreeDescendants().OfType<Button>().Where(b => b.Text == text && Shown(b)).ElementAt(index);

        /// <summary>
        /// Recursive: an element counts as shown unless it or any ancestor is a VisualElement with
        /// IsVisible false. Reaching a null parent ends the walk as shown.
        /// </summary>
        internal static bool Shown(Element e) => e == null || (e is not VisualElement { IsVisible: false } && Shown(e.Parent));

        /// <summary>
        /// Same steps as in BaseCSP4Tests: the model goes into a local for the lambda, GlobalIni is
        /// set, then the section is selected.
        /// </summary>
        static BaseCSP Show(int section, out BaseCSPViewModel model)
        {
            var page = (BaseCSP)CardManagerHost.Show("BaseCSPItem");
            var m = model = page.Model;
            Run(() => page.GlobalIni = Global.Instance);
            Run(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = m.Submenu[section]);
            return page;
        }

        /// <summary>
        /// Takes a snapshot array; tests call it again after each action to see the refreshed rows.
        /// </summary>
        static BaseCSPViewModel.ContainerData[] Rows(BaseCSPViewModel model) => model.MapFile.ContainerData.ToArray();

        /// <summary>Clicks the button and enters the PIN in the PasswordEnterPopup it opens.</summary>
        static void WithPin(BaseCSP page, Button button, string pin)
        {
            // The popup is looked up right after the click, and Single requires exactly one
            // PasswordEnterPopup to be open.
            Run(() => button.SendClicked());
            var popup = page.GetVisualTreeDescendants().OfType<PasswordEnterPopup>().Single();
            Run(() => popup.FindByName<Entry>("PasswordEntry").Text = pin);
            Run(() => ButtonOf(popup, "OK").SendClicked());
        }

        [Fact]
        public void Config_ShowsTheRegistryValuesAndTheTogglesChangeThem()
        {
            // The cache mode names depend on the card's TCOS version, so a fresh card is needed.
            FreshCard();
            var page = Show(0, out var model);

            Assert.True(model.CSPConfig.RegLogLevel);
            var texts = CardManagerHost.Texts(page);
            Assert.Contains("[Logging: True]", texts);
            Assert.Contains(": TCOS3_EXACT_CACHE", texts); // CacheMode 2 on a TCOS 3.0 card
            Assert.Contains(": SMART", texts);
            Assert.Equal(2, page.FindByName<Picker>("PickerCacheMode").SelectedIndex);

            Run(() => ButtonOf(page, "Logging: True").SendClicked());
            // Switching logging off writes LogLevel 0 as a number.
            Assert.Equal(0, FileRegistry.GetValue(Gen4, "LogLevel"));
            Assert.Contains("[Logging: False]", CardManagerHost.Texts(page));

            Run(() => page.FindByName<Picker>("PickerPinCacheType").SelectedIndex = 1);
            Assert.Equal(1, FileRegistry.GetValue(Gen4, "GlobalachPinMode")); // written under the key it is read from
            Assert.Contains(": NORMAL", CardManagerHost.Texts(page));
            Run(() => page.FindByName<Picker>("PickerCacheMode").SelectedIndex = 1);
            // The cache mode is written as the picker's index, and the shown name follows it.
            Assert.Equal(1, FileRegistry.GetValue(Gen4, "CacheMode"));
            Assert.Contains(": TCOS3_PERSISTENT_CACHE", CardManagerHost.Texts(page));
        }

        [Fact]
        public void Config_WithNoDriverTheNotificationSaysSo()
        {
            // This test only reads the page, so it does not reset the card.
            var page = Show(0, out _);
            Assert.Equal(CardManager.Properties.Strings.str_MissingCSP, page.FindByName<NotificationView>("NotificationView").Text);
            Assert.Contains(CardManager.Properties.Strings.str_MissingCSP, CardManagerHost.Texts(page));
        }

        [Fact]
        public void MapFile_ListsTheContainersAndMarkDefaultAndDeleteChangeTheCard()
        {
            FreshCard();
            try
            {
                var page = Show(1, out var model);
                var rows = Rows(model);
                Assert.Equal(4, rows.Length);
                Assert.Equal("{6B3F1A20-5D2E-4C71-9A0B-3E5F7C1D2A40}", rows[0].GUID);
                // Row 0 is the profile's default RSA container with a certificate.
                Assert.Equal(("Default", "Cert", 2048, "RSA"), (rows[0].DefaultCheckIcon, rows[0].CertCheckIcon, rows[0].Size, rows[0].KeyType));
                // Row 1 is the EC container, not the default.
                Assert.Equal(("", "EC", 256), (rows[1].DefaultCheckIcon, rows[1].KeyType, rows[1].Size));
                Assert.Equal("Free", rows[2].ValidCheckIcon);
                Assert.Contains("{0C9E4D71-8A3B-4F26-B5D1-7E2A9C6F0B13}", CardManagerHost.Texts(page));

                Run(() => ButtonOf(page, "Mark default").SendClicked()); // the only one: row 1
                // On the card, marking row 1 as default also removes the mark from row 0.
                Assert.True(Global.Instance.MyCard.GetContainerInfo()[1].IsDefault);
                Assert.False(Global.Instance.MyCard.GetContainerInfo()[0].IsDefault);
                Assert.Equal("Default", Rows(model)[1].DefaultCheckIcon);

                // row 0's key is associated with row 1: it cannot be deleted
                Run(() => ButtonOf(page, "Delete", 0).SendClicked());
                // StartsWith, because the notification carries more text after the fixed message.
                Assert.StartsWith(CardManager.Properties.Strings.str_CannotDeleteContainer, page.FindByName<NotificationView>("NotificationView").Text);
                // The refusal leaves the card unchanged.
                Assert.NotEqual("", Global.Instance.MyCard.GetContainerInfo()[0].Guid);

                Run(() => ButtonOf(page, "Delete", 1).SendClicked());
                // Row 1's key has no association blocking it, so its container is removed and the
                // slot shows as free.
                Assert.Equal("", Global.Instance.MyCard.GetContainerInfo()[1].Guid);
                Assert.Equal("Free", Rows(model)[1].ValidCheckIcon);

                Run(() => ButtonOf(page, "Create", 1).SendClicked()); // slot 2 (slot 1 is free now too)
                var created = Global.Instance.MyCard.GetContainerInfo()[2];
                // The created container gets a new GUID: 36 uppercase hex digits and hyphens
                // inside braces.
                Assert.Matches(@"^\{[0-9A-F-]{36}\}$", created.Guid);
                // A container created with this button has a 2048-bit key.
                Assert.Equal(2048, created.KeySize);
                Assert.Equal(created.Guid, Rows(model)[2].GUID);
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void MapFile_ShowsTheCertificateAndPutsItInThePersonalStore()
        {
            // This test only reads the card, but it adds a certificate to the user's store.
            var page = Show(1, out var model);
            Run(() => ButtonOf(page, "Certificate").SendClicked());
            var popup = page.GetVisualTreeDescendants().OfType<CertPopup>().Single();
            Assert.Contains(CardManagerHost.Texts(popup), t => t.StartsWith("Subject: ") && t.Contains("CN=VCARD Test User"));
            Run(() => ButtonOf(popup, "OK").SendClicked());
            // Waits for the certificate popup to close before the next button lookup.
            Assert.True(WaitFor(() => !page.GetVisualTreeDescendants().OfType<CertPopup>().Any()));

            Run(() => ButtonOf(page, "Personal store").SendClicked());
            // Opens the current user's personal store read-write. Single fails if the certificate
            // is missing or was added twice. Removing it keeps later runs from finding two copies.
            using var store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            var cert = store.Certificates.Single(c => c.Subject.Contains("CN=VCARD Test User"));
            store.Remove(cert);
        }

        [Fact]
        public void MapFile_RenewSavesARequestSignedOnTheCardAfterThePin()
        {
            try
            {
                var page = Show(1, out var model);
                var notification = page.FindByName<NotificationView>("NotificationView");
                // The wrong PIN goes first, so the same loop covers both the refusal and the saved
                // request.
                foreach (var pin in new[] { "111111", "654321" }) // a wrong PIN first: the card refuses it
                {
                    WithPin(page, ButtonOf(page, "Renew"), pin);
                    // The expected notification prefix depends on which PIN was entered; the
                    // notification text is the failure message.
                    Assert.True(WaitFor(() => notification.Text?.StartsWith(pin == "111111" ? "PIN: the card answered 63C" : "Renewal request saved: ") == true), notification.Text);
                }
                // The notification ends with the path of the saved request.
                string path = notification.Text.Substring("Renewal request saved: ".Length);
                // The request file is named after container 0's GUID.
                Assert.EndsWith("6B3F1A20-5D2E-4C71-9A0B-3E5F7C1D2A40.csr", path);
                // the request's signature is checked as it is loaded: made with the container's key
                var request = System.Security.Cryptography.X509Certificates.CertificateRequest.LoadSigningRequestPem(File.ReadAllText(path), System.Security.Cryptography.HashAlgorithmName.SHA256);
                // The certificate in container 0 is what the request must match.
                var cert = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(Global.Instance.MyCard.ReadContainerCertificate(Global.Instance.MyCard.GetContainerInfo()[0]));
                Assert.Equal(cert.Subject, request.SubjectName.Name);
                // Matching subject and public key ties the request to that container's key pair.
                Assert.Equal(cert.PublicKey.EncodedKeyValue.RawData, request.PublicKey.EncodedKeyValue.RawData);
                // The finally block resets the card after the PIN attempts.
                File.Delete(path);
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void MapFile_CreateOnASlotWithAPinAsksForItFirst()
        {
            FreshCard();
            try
            {
                var card = Global.Instance.MyCard;
                // The associated container of slot 1 is deleted on the card before the page is
                // opened.
                Assert.True(card.DeleteContainer(card.GetContainerInfo()[1]).Success); // slot 1 free: key 85, PIN 01
                var page = Show(1, out var model);
                var notification = page.FindByName<NotificationView>("NotificationView");
                // With only slot 1 free among the first rows, index 0 is its Create button.
                WithPin(page, ButtonOf(page, "Create", 0), "111111"); // a wrong PIN: the card refuses it
                Assert.True(WaitFor(() => notification.Text == "PIN: the card answered 63C2"), notification.Text);
                // The refused PIN creates nothing, neither on the card nor in the list.
                Assert.Equal("", card.GetContainerInfo()[1].Guid);
                Assert.Equal("Free", Rows(model)[1].ValidCheckIcon);

                WithPin(page, ButtonOf(page, "Create", 0), "123456");
                // The container is created after the correct PIN, so the row is polled until it is
                // no longer free.
                Assert.True(WaitFor(() => Rows(model)[1].ValidCheckIcon != "Free"), notification.Text);
                var created = card.GetContainerInfo()[1];
                // The new container appears on row 1 with a 256-bit key.
                Assert.Equal((created.Guid, 256), (Rows(model)[1].GUID, created.KeySize));
            }
            finally { FreshCard(); }
        }

        [Fact]
        public void Reset_ResetsTheChosenAreas()
        {
            FreshCard();
            try
            {
                var page = Show(0, out var model);
                Run(() => ButtonOf(page, "Reset card areas").SendClicked());
                var popup = page.GetVisualTreeDescendants().OfType<ResetMscpPopup>().Single();
                // The popup lists the containers it would reset.
                Assert.Contains("{6B3F1A20-5D2E-4C71-9A0B-3E5F7C1D2A40}", CardManagerHost.Texts(popup));
                // Only the container map area is chosen.
                Run(() => popup.FindByName<CheckBox>("ResetCmap").IsChecked = true);
                Run(() => ButtonOf(popup, "Reset").SendClicked());

                var card = Global.Instance.MyCard;
                // Every slot on the card has lost its GUID.
                Assert.True(card.GetContainerInfo().All(c => c.Guid == ""));
                Assert.Equal(0x84, card.GetContainerInfo()[0].SecretId); // the TSEC file was not chosen
                Assert.True(WaitFor(() => model.MapFile.ContainerData.All(r => r.ValidCheckIcon == "Free")));
                // The popup's result task completes with true after a successful reset.
                Assert.Equal(true, popup.Result.Result);

                // without the CSP application the card refuses the reset, and the popup says so
                card.SelectFileByID(new byte[] { 0x3F, 0x00 });
                // The CSP application 6000 is deleted at the root, so the next reset has nothing
                // to work on.
                Assert.True(card.deleteFile("6000").Success);
                Run(() => ButtonOf(page, "Reset card areas").SendClicked());
                popup = page.GetVisualTreeDescendants().OfType<ResetMscpPopup>().Single();
                Run(() => popup.FindByName<CheckBox>("ResetCmap").IsChecked = true);
                Run(() => ButtonOf(popup, "Reset").SendClicked());
                // The same steps now complete the popup's result with false.
                Assert.Equal(false, popup.Result.Result);
            }
            finally { FreshCard(); }
        }
    }
}
