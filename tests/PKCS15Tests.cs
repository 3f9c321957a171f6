/*
 * Drives the CardManager PKCS#15 page inside the MauiHost shell against the card that CardStandIn
 * serves, reading what the page shows and clicking its buttons and popups. Open navigates to the
 * page, restarts the card and waits for the ReaderChanged event that reports it, so each test
 * starts on a page loaded from a fresh card. View access goes through HostDispatcher because card
 * events change the page from another thread. Tests that change the card or use nopkcs15.profile
 * restart it in finally, and Dispose returns to Home.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Popups;
using CommunityToolkit.Maui.Views;
using libSmartCard;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The CardManager PKCS#15 page as the shell shows it (stubs/MauiHost), on the card stand-in: card.profile holds a
    /// PKCS#15 application (key 84, its certificate, PINs 01 and 81 with PUK 02), nopkcs15.profile a card without one.
    /// </summary>
    public class PKCS15Tests : IDisposable
    {
        /// <summary>Back to Home, so that card events in other tests do not make this page read the card.</summary>
        public void Dispose() => CardManagerHost.Show("HomeItem");

        /// <summary>
        /// The subject as the page prints it. The key tile, the certificate tile and the
        /// certificate popup all show it.
        /// </summary>
        const string Subject = "C=DE, O=VCARD, CN=VCARD Test User";

        /// <summary>Shows the page and inserts a fresh card (the profile's state); returns once the shell has reloaded the page.</summary>
        static PKCS15 Open(out PKCS15ViewModel model, string profile = null)
        {
            var page = (PKCS15)CardManagerHost.Show("PKCS15Item");
            // The page's BindingContext is the view model whose App the tests check.
            model = (PKCS15ViewModel)page.BindingContext;
            int inserted = 0;
            // runs after Global's own handler, which reloads the page on the card change
            EventHandler<ReaderChangedArgs> count = (s, e) => { if (Global.Instance.MyCard != null) Interlocked.Increment(ref inserted); };
            // Subscribed before the restart so the insertion event cannot be missed. It is removed
            // in finally so later card events are not counted.
            Global.Instance.MyFactory.ReaderChanged += count;
            try
            {
                // null leaves the profile choice to CardStandIn.Restart. A name is looked up in
                // stubs/VirtualCard under CardStandIn.Root.
                CardStandIn.Restart(profile == null ? null : Path.Combine(CardStandIn.Root, "stubs", "VirtualCard", profile));
                // The count only rises once MyCard is set, so a removal event during the restart
                // does not end the wait.
                Assert.True(WaitFor(() => inserted > 0), "card not seen");
            }
            finally { Global.Instance.MyFactory.ReaderChanged -= count; }
            return page;
        }

        static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            // Polls ten times a second, so the default 15 seconds gives at most 150 checks.
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            // Checks once more after the loop, so a condition met during the last sleep still
            // counts.
            return condition();
        }

        /// <summary>
        /// Selecting the named submenu entry switches the results to that section, as a tap would.
        /// </summary>
        static void Pick(PKCS15 page, string section) =>
            HostDispatcher.Instance.Dispatch(() => page.FindByName<CollectionView>("SubmenuCollectionView").SelectedItem = section);

        /// <summary>
        /// SendClicked runs the button's handlers as a click would.
        /// </summary>
        static void Click(Page page, string button) =>
            HostDispatcher.Instance.Dispatch(() => page.FindByName<Button>(button).SendClicked());

        /// <summary>The result tiles as the page shows them, each as the concatenation of its texts.</summary>
        static List<string> Results(PKCS15 page) => Texts(page.FindByName<CollectionView>("CollectionViewResults"));

        /// <summary>Texts and popups are read under the dispatcher, as card events change the page from their own thread.</summary>
        static T OnUi<T>(Func<T> f)
        {
            T result = default;
            // result is read after Dispatch returns, so it holds f's value only if Dispatch runs f
            // before returning.
            HostDispatcher.Instance.Dispatch(() => result = f());
            return result;
        }

        static List<string> Texts(Element element) => OnUi(() => CardManagerHost.Texts(element));

        /// <summary>The popups over the page; a closed popup leaves the page a moment later (and changes the tree meanwhile).</summary>
        static List<Popup> Popups(Page page)
        {
            for (int i = 0; ; i++)
            {
                // Up to 21 tries, 50 ms apart. The filter retries the exception only while i is
                // below 20, so a tree that keeps changing for about a second makes the last try
                // throw.
                try { return OnUi(() => ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Popup>().ToList()); }
                catch (InvalidOperationException) when (i < 20) { Thread.Sleep(50); }
            }
        }

        static void CloseAllPopups(Page page) =>
            Assert.True(WaitFor(() =>
            {
                var p = Popups(page);
                // Only the top popup is closed per poll, and the next poll sees the rest. The wait
                // ends once none is left, or fails after 15 seconds.
                if (p.Count > 0) HostDispatcher.Instance.Dispatch(() => p.Last().Close());
                return p.Count == 0;
            }), "popups stay open");

        static void Answer(Page page, string answer)
        {
            // The descendants are gathered on the UI thread and filtered afterwards. Single fails
            // unless the top popup has exactly one button with that text.
            var button = OnUi(() => Popups(page).Last().GetVisualTreeDescendants()).OfType<Button>().Single(b => b.Text == answer);
            HostDispatcher.Instance.Dispatch(() => button.SendClicked());
        }

        [Fact]
        public void Sections_ListTheKeysCertificatesPinsAndTokenInfoOfTheCard()
        {
            var page = Open(out var model);
            // The page takes the card's PKCS#15 application, found by its AID.
            Assert.Equal("D27600006601", model.App.AID);

            Pick(page, "Keys");
            Assert.Contains("Keys", Texts(page));
            // A tile's texts run together with no separator, so label, subject and key details
            // form one string.
            Assert.Equal(new[] { "Key VCARD Test User" + Subject + "ID 01, RSA 2048 bits, usage: decrypt, sign" }, Results(page));

            Pick(page, "Certificates");
            var cert = Assert.Single(Results(page));
            // In this profile the issuer equals the subject. The validity dates are only checked
            // for their lead-in.
            Assert.StartsWith("Certificate VCARD Test User" + Subject + "Issuer: " + Subject + "Valid from ", cert);
            Assert.EndsWith("[Show certificate]", cert);

            Pick(page, "PINs");
            // The two PIN tiles carry PUK among their texts. The PUK's own tile shows a fixed
            // length of 8, against the PINs' range of 6..8.
            Assert.Equal(new[] { "PIN User PINPUKStored length 8, length 6..8", "PIN Signature PINPUKStored length 8, length 6..8",
                "PIN PUKStored length 8, length 8" }, Results(page));

            Pick(page, "Token info");
            var texts = Texts(page);
            Assert.Contains("Token label: VCARD Test Token", texts);
            Assert.Contains("Manufacturer: VCARD", texts);
            Assert.Contains("Serial number: 1234567890ABCDEF", texts);
            Assert.Contains("Flags: loginRequired", texts);
            // The create section belongs to cards without the application, so it must not show
            // here.
            Assert.DoesNotContain(texts, t => t.StartsWith("[Create"));
        }

        [Fact]
        public void ShowCertificate_OpensItInCertPopup()
        {
            var page = Open(out var model);
            Pick(page, "Certificates");
            var results = page.FindByName<CollectionView>("CollectionViewResults");
            // The tile is built from the item template and bound by hand to the only KeyTile. Then
            // its only button is clicked.
            var tile = (View)results.ItemTemplate.CreateContent();
            tile.BindingContext = results.ItemsSource.Cast<KeyTile>().Single();
            HostDispatcher.Instance.Dispatch(() => tile.GetVisualTreeDescendants().OfType<Button>().Single().SendClicked());

            var popup = Assert.IsType<CertPopup>(Assert.Single(Popups(page)));
            Assert.Contains("Subject: " + Subject, Texts(popup));
            Assert.Contains(Texts(popup), t => t.StartsWith("Valid from "));
            Answer(page, "OK");
            // The closed popup leaves the tree a moment later, hence the wait.
            Assert.True(WaitFor(() => Popups(page).Count == 0));
        }

        [Fact]
        public void DeleteCertificate_RemovesItFromTheListAndTheCard()
        {
            var page = Open(out var model);
            try
            {
                Pick(page, "Certificates");
                var results = page.FindByName<CollectionView>("CollectionViewResults");
                // The tile is selected first, because ButtonDelete acts on the selected item.
                HostDispatcher.Instance.Dispatch(() => results.SelectedItem = results.ItemsSource.Cast<KeyTile>().Single());
                Click(page, "ButtonDelete");

                Assert.Empty(Results(page));
                var card = Global.Instance.MyCard;
                Assert.Empty(card.GetPkcs15Certificates(model.App));
                // Selecting the certificate EF on the card now fails with 6A82, so the file itself
                // is gone, not only its listing.
                Assert.Equal(0x6A82, (ushort)card.SelectFilePath("3F00/5015/C000").SW);
                Pick(page, "Keys");
                Assert.Single(Results(page)); // the key stays
            }
            finally { CardStandIn.Restart(); }
        }

        [Fact]
        public void Delete_WithNoCertificateSelectedLeavesTheCardAlone()
        {
            var page = Open(out var model);
            Pick(page, "Certificates");
            // With no tile selected, delete changes nothing on the page or the card.
            Click(page, "ButtonDelete");
            Assert.Single(Results(page));
            Assert.Single(Global.Instance.MyCard.GetPkcs15Certificates(model.App));
        }

        [Fact]
        public void Refresh_ReadsTheCardAgain()
        {
            var page = Open(out var model);
            try
            {
                Pick(page, "Certificates");
                var card = Global.Instance.MyCard;
                // Deleted on the card behind the page's back, so the page keeps its old list until
                // it is asked again.
                Assert.True(card.DeletePkcs15Certificate(model.App, (PKCS15Certificate)card.GetPkcs15Certificates(model.App).Single()).Success);
                Assert.Single(Results(page));

                Click(page, "ButtonRefresh");
                // Refresh reads the card anew, and the deleted certificate is gone.
                Assert.Empty(Results(page));
            }
            finally { CardStandIn.Restart(); }
        }

        [Fact]
        public void Help_IsShownOnceEachTimeThePageAppearsOnACardWithoutApplication()
        {
            var page = Open(out _, "nopkcs15.profile");
            try
            {
                // The help popup that the insertion opened is closed first, so a new one can be
                // counted.
                CloseAllPopups(page);
                CardManagerHost.Show("HomeItem");
                page = (PKCS15)CardManagerHost.Show("PKCS15Item");
                // the shell gives the page Global again after card events (and on its first navigation, more than once)
                HostDispatcher.Instance.Dispatch(() => page.GlobalIni = Global.Instance);
                // Returning to the page and setting GlobalIni again shows the help exactly once,
                // not once per assignment.
                Assert.IsType<TextPopup>(Assert.Single(Popups(page)));
            }
            finally { CloseAllPopups(page); CardStandIn.Restart(); }
        }

        [Fact]
        public void Install_CardWithoutApplicationGetsItAfterConfirmation()
        {
            var page = Open(out var model, "nopkcs15.profile");
            try
            {
                // On a card without the application, the create section shows instead of the
                // sections.
                Assert.True(WaitFor(() => page.FindByName<Button>("ButtonCreate").IsVisible), "install section not shown");
                Assert.Null(model.App);
                // The help popup is the last one over the page. Its title label and editor text
                // are checked.
                var info = Assert.IsType<TextPopup>(Popups(page).Last());
                Assert.Equal("PKCS#15 help", info.FindByName<Label>("LabelView").Text);
                Assert.StartsWith("The card has no PKCS#15 application.", info.FindByName<Editor>("TextEditor").Text);
                CloseAllPopups(page);
                // Once the popup is closed, the page itself still shows the explanation.
                Assert.Contains("The card has no PKCS#15 application.", Texts(page));

                Click(page, "ButtonCreate");
                // The question names the AID that will be created.
                Assert.Contains("Create the PKCS#15 application D27600006601 on the card?", Texts(Popups(page).Last()));
                Answer(page, "Yes");

                // Yes creates the application. model.App is set once the page has loaded it.
                Assert.True(WaitFor(() => model.App != null), "sections not shown");
                Assert.True(WaitFor(() => Popups(page).Count == 0));
                // The card now lists exactly one PKCS#15 application, with the expected AID.
                Assert.Equal("D27600006601", Assert.Single(Global.Instance.MyCard.getPKCS15AppInCardApps()).AID);
                Assert.False(page.FindByName<Button>("ButtonCreate").IsVisible);
                Pick(page, "Token info");
                // The new application has a generic token label but the card's serial number.
                Assert.Contains("Token label: PKCS#15", Texts(page));
                Assert.Contains("Serial number: 1234567890ABCDEF", Texts(page));
                Pick(page, "Keys");
                Assert.Empty(Results(page));
                // An empty key list shows a sentence in place of tiles.
                Assert.Contains("The application holds no key.", Texts(page));
            }
            finally { CloseAllPopups(page); CardStandIn.Restart(); }
        }

        [Fact]
        public void Install_AnsweredNoLeavesTheCardWithoutApplication()
        {
            var page = Open(out var model, "nopkcs15.profile");
            try
            {
                Assert.True(WaitFor(() => page.FindByName<Button>("ButtonCreate").IsVisible), "install section not shown");
                CloseAllPopups(page);
                Click(page, "ButtonCreate");
                // No leaves the card without the application and keeps the create button in place.
                Answer(page, "No");

                Assert.True(WaitFor(() => Popups(page).Count == 0));
                Assert.Null(model.App);
                Assert.Empty(Global.Instance.MyCard.getPKCS15AppInCardApps());
                Assert.True(page.FindByName<Button>("ButtonCreate").IsVisible);
            }
            finally { CloseAllPopups(page); CardStandIn.Restart(); }
        }
    }
}
