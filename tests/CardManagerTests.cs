using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CardManager;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using libSmartCard.UI;
using MauiHost;
using Microsoft.Maui.Controls;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CardManager started the way stubs/MauiHost starts it (MauiProgram, App, AppShell), on the card stand-in in the
    /// first vpcd reader (Virtual PCD 00 00); the second vpcd reader (00 01) stays empty.
    /// </summary>
    public class CardManagerTests
    {
        const string CardReader = "Virtual PCD 00 00", EmptyReader = "Virtual PCD 00 01";
        static readonly string[] Profile = File.ReadAllLines(Path.Combine(CardStandIn.Root, "stubs", "VirtualCard", "card.profile"));
        // the stand-in's card number (EF.GDO 2F02, tag 5A) and ATR text, as its profile gives them
        static readonly string Serial = Profile.First(l => l.StartsWith("ef 3F00/2F02 ")).Split("data=5A")[1].Substring(2);
        static readonly string Historical = ProfileValue("historical");
        /// <summary>
        /// Finds the first line that starts with the key and a space and returns the rest: for a
        /// line "chip X" it returns "X".
        /// </summary>
        static string ProfileValue(string key) => Profile.First(l => l.StartsWith(key + " ")).Substring(key.Length + 1);

        static MainPage Home(out MainPageViewModel model)
        {
            var page = (MainPage)CardManagerHost.Show("HomeItem");
            // The page's binding context is its view model.
            model = (MainPageViewModel)page.BindingContext;
            return page;
        }

        /// <summary>
        /// Selecting through the CollectionView goes through the same path a user's tap would;
        /// Single throws if the reader is not listed.
        /// </summary>
        static void Pick(MainPage page, MainPageViewModel model, string reader) =>
            HostDispatcher.Instance.Dispatch(() =>
                page.FindByName<CollectionView>("ReadersCollectionView").SelectedItem = model.Readers.Single(r => r.ReaderName == reader));

        static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void Home_ListsTheVpcdReadersWithTheirEmptyState()
        {
            var page = Home(out var model);

            Assert.False(model.Readers.Single(r => r.ReaderName == CardReader).IsEmpty);
            Assert.True(model.Readers.Single(r => r.ReaderName == EmptyReader).IsEmpty);
            // The empty reader is the only entry in EmptyReaders.
            Assert.Equal(EmptyReader, Assert.Single(model.EmptyReaders).ReaderName);
            var texts = CardManagerHost.Texts(page);
            Assert.Contains(CardReader, texts);
            Assert.Contains(EmptyReader + " (empty)", texts);
        }

        [Fact]
        public void Home_PickingTheReaderWithTheCardShowsItsNumberAndAtr()
        {
            var page = Home(out var model);
            // Picking the empty reader first makes the card values appear only through the switch
            // to the card reader.
            Pick(page, model, EmptyReader);
            Assert.Null(model.Cardnumber);

            Pick(page, model, CardReader);

            Assert.Equal(Serial, model.Cardnumber);
            Assert.Equal(Historical, model.Cardtype);
            Assert.StartsWith("3B", model.ATR);
            // The ATR carries the historical text as ASCII bytes, written as hex.
            Assert.Contains(string.Concat(Encoding.ASCII.GetBytes(Historical).Select(b => b.ToString("X2"))), model.ATR);
            // The TCOS version is the second word of the historical text.
            Assert.Equal(Historical.Split(' ')[1], model.TCOSVersion);
            Assert.Equal(ProfileValue("chip"), model.ChipType);
            Assert.Equal(ProfileValue("memory"), model.Cardmemory);
            // Free memory lies strictly between 0 and the total card memory.
            Assert.InRange(int.Parse(model.Freememory), 1, int.Parse(model.Cardmemory) - 1);
            Assert.Contains("Card number: " + Serial, CardManagerHost.Texts(page));
        }

        [Fact]
        public void Home_VisitedAgainKeepsThePickedReader()
        {
            var page = Home(out var model);
            try
            {
                Pick(page, model, EmptyReader);
                // Showing another page and coming back checks that the home page keeps its reader
                // selection.
                CardManagerHost.Show("SmartAPDUItem");
                page = Home(out model);
                Assert.Equal(EmptyReader, model.SelectedReader?.ReaderName);
                // With the empty reader picked, Global holds no card.
                Assert.Null(Global.Instance.MyCard);
                Assert.Null(model.Cardnumber);
            }
            finally { Pick(page, model, CardReader); }
        }

        [Fact]
        public void Home_WithNoCardTheCardFieldsStayEmpty()
        {
            var page = Home(out var model);
            try
            {
                CardStandIn.Stop();
                HostDispatcher.Instance.Dispatch(() => page.FindByName<Button>("ReloadButton").SendClicked());
                Assert.True(WaitFor(() => model.Readers.All(r => r.IsEmpty)));
                Pick(page, model, CardReader);

                Assert.Null(model.Cardnumber);
                Assert.Null(model.ATR);
                Assert.Null(model.Cardtype);
                // The card number label stays, with no value after it.
                Assert.Contains("Card number: ", CardManagerHost.Texts(page));
            }
            finally { CardStandIn.Restart(); }
        }

        [Fact]
        public void Start_AppAndShellComeUpWithTheMenuAndGlobalSeesTheCard()
        {
            var shell = CardManagerHost.Start();

            Assert.Same(CardManagerHost.App, Application.Current);
            Assert.Same(shell, CardManagerHost.App.Windows[0].Page);
            // Compared in sorted order, because the menu order is changed by UpdateMenu.
            Assert.Equal(new[] { "Home", "Settings", "Personal", "PIN handling", "Smart APDU", "File browser", "PKCS#15", "Base CSP", "Base CSP 4", "Support" }.Order(),
                shell.Items.Select(i => i.Title).Order()); // UpdateMenu puts the items with a page first
            // visible are the items whose page is in the build (Home at least); Personal and Support have no page
            var visible = shell.Items.Where(i => i.FlyoutItemIsVisible).Select(i => i.Route).ToList();
            // The visible items are exactly those that contain a page.
            Assert.Equal(shell.Items.Where(i => i.Items.Count > 0).Select(i => i.Route), visible);
            Assert.Contains("HomeItem", visible);
            Assert.DoesNotContain("PersonalItem", visible);
            Assert.DoesNotContain("SupportHelperItem", visible);
            Assert.Same(Global.Instance, shell.GlobalIni);
            Assert.Contains(CardReader, shell.GlobalIni.MyFactory.ListSmartCardReaders);
            Assert.Equal(Serial, shell.GlobalIni.MyCard.getCardNumber());
            // The version name is the first word of the historical text.
            Assert.Equal(Historical.Split(' ')[0], shell.GlobalIni.MyVersion.VersionName);
        }

        [Fact]
        public void Start_CardRemovedAndInsertedAgainIsPickedUpByGlobal()
        {
            var page = Home(out var model);
            var global = Global.Instance;
            int changes = 0;
            // Interlocked, because the handler may run on another thread than the test.
            EventHandler<libSmartCard.ReaderChangedArgs> count = (s, e) => Interlocked.Increment(ref changes);
            global.MyFactory.ReaderChanged += count;
            try
            {
                CardStandIn.Stop();
                Assert.True(WaitFor(() => changes > 0 && global.MyCard == null), "removal not seen");
                Assert.True(WaitFor(() => model.Cardnumber == null), "page not refreshed after removal");

                // Counts from here, so only events after the restart satisfy the next wait.
                int before = changes;
                CardStandIn.Restart();
                Assert.True(WaitFor(() => changes > before && global.MyCard != null), "insertion not seen");
                Assert.Equal(Serial, global.MyCard.getCardNumber());
                Assert.True(WaitFor(() => model.Cardnumber == Serial), "page not refreshed after insertion");
            }
            finally
            {
                global.MyFactory.ReaderChanged -= count;
                // Restarts only if the card is still missing, for example after a failed wait.
                if (global.MyCard == null) CardStandIn.Restart();
            }
        }
    }
}
