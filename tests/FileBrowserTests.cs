using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Popups;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The file browser page (flyout item FileBrowserItem) and its file view popup, through the page as the shell
    /// creates it, on the card stand-in; what the card holds is read from its profile.
    /// </summary>
    public class FileBrowserTests
    {
        static readonly string[] Profile = File.ReadAllLines(Path.Combine(CardStandIn.Root, "stubs", "VirtualCard", "card.profile"));

        /// <summary>The profile's DFs and EFs directly in the DF path ("3F00/4101"), as FID and "DF"/"EF".</summary>
        static List<(string, string)> Children(string path) =>
            Profile.Select(l => l.Split(' ')).Where(w => w.Length > 1 && (w[0] == "df" || w[0] == "ef")
                && w[1].StartsWith(path + "/") && w[1].Length == path.Length + 5)
                .Select(w => (w[1].Substring(path.Length + 1), w[0].ToUpper())).ToList();

        /// <summary>
        /// Takes the hex after data= on the single ef line for exactly that path, up to the next
        /// space; Single throws if the path is missing or repeated. Half its length is the size in
        /// bytes.
        /// </summary>
        static string Data(string path) => Profile.Single(l => l.StartsWith("ef " + path + " ")).Split("data=")[1].Split(' ')[0];

        /// <summary>The page as the shell shows it, given Global again as on each navigation (it lists the MF).</summary>
        static FileBrowser Browser(out FileBrowserViewModel model)
        {
            // Shows the page through its flyout item, as the shell does, rather than constructing
            // it.
            var page = (FileBrowser)CardManagerHost.Show("FileBrowserItem");
            // Each test thus starts at the root, whatever folder an earlier test left open.
            HostDispatcher.Instance.Dispatch(() => page.GlobalIni = CardManagerHost.Shell.GlobalIni);
            model = (FileBrowserViewModel)page.BindingContext;
            return page;
        }

        /// <summary>
        /// Single throws unless exactly one button under root carries this text, so each label must
        /// be unique in that tree; SendClicked raises the click as a tap would.
        /// </summary>
        static void Click(Element root, string text) =>
            HostDispatcher.Instance.Dispatch(() => root.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text).SendClicked());

        /// <summary>
        /// Sets the SelectedItem of the CollectionView named Nodes to the matching node object from
        /// MyNodes; Single requires the name to be unique.
        /// </summary>
        static void Select(FileBrowser page, FileBrowserViewModel model, string name) =>
            HostDispatcher.Instance.Dispatch(() => page.FindByName<CollectionView>("Nodes").SelectedItem = model.MyNodes.Single(n => n.Name == name));

        static void Open(FileBrowser page, FileBrowserViewModel model, string name)
        {
            Select(page, model, name);
            Click(page, "Open folder");
        }

        static FileViewPopup OpenFile(FileBrowser page, FileBrowserViewModel model, string name)
        {
            Select(page, model, name);
            Click(page, "Open file");
            return page.GetVisualTreeDescendants().OfType<FileViewPopup>().Single();
        }

        /// <summary>
        /// Joins the message's spans into one string, or gives null when there is no notification,
        /// so Assert.Equal and Assert.Null both work.
        /// </summary>
        static string Text(Notification n) => n == null ? null : string.Concat(n.Message.Spans.Select(s => s.Text));

        /// <summary>True when a label below root shows text as its formatted text and it and its parents are visible.</summary>
        static bool Shows(Element root, string text) =>
            root.GetVisualTreeDescendants().OfType<Label>().Any(l => l.FormattedText?.ToString() == text && Visible(l));

        /// <summary>
        /// Walks up through the parents: any visual element with IsVisible false hides the label,
        /// non-visual elements are passed over, and reaching a null parent ends the walk as
        /// visible.
        /// </summary>
        static bool Visible(Element e) => e == null || (e is not VisualElement { IsVisible: false } && Visible(e.Parent));

        [Fact]
        public void ListingTheMFShowsTheStandInsDFsAndEFs()
        {
            var page = Browser(out var model);

            Assert.Equal("/", model.CurrentDir);
            var listed = model.MyNodes.Select(n => (n.Name, n.Tag)).ToList();
            // Every child of 3F00 in the profile must be listed; the page may list more.
            Assert.All(Children("3F00"), c => Assert.Contains(c, listed));
            Assert.DoesNotContain(model.MyNodes, n => n.Name == "..");
            Assert.Contains("4101DF", CardManagerHost.Texts(page));
            // Each entry's texts join name and tag, and an EF adds its size: a data= value of 20
            // hex digits would give 2F02EF10 bytes.
            Assert.Contains($"2F02EF{Data("3F00/2F02").Length / 2} bytes", CardManagerHost.Texts(page));
        }

        [Fact]
        public void EnteringADfAndGoingBackUp()
        {
            var page = Browser(out var model);

            Open(page, model, "4101");
            Assert.Equal("/4101", model.CurrentDir);
            // Expected order: .. first, then the profile's children with DFs before EFs; OrderBy
            // on a bool puts false first and is stable, so profile order holds within each group.
            Assert.Equal(new[] { ("..", "DF") }.Concat(Children("3F00/4101").OrderBy(c => c.Item2 == "EF")), model.MyNodes.Select(n => (n.Name, n.Tag)));
            Open(page, model, "4120");
            Assert.Equal("/4101/4120", model.CurrentDir);
            Assert.Equal(Children("3F00/4101/4120").Select(c => c.Item1), model.MyNodes.Skip(1).Select(n => n.Name));

            Open(page, model, "..");
            Assert.Equal("/4101", model.CurrentDir);
            Assert.Contains(model.MyNodes, n => n.Name == "4120");
            Open(page, model, "..");
            Assert.Equal("/", model.CurrentDir);
            Assert.Contains(model.MyNodes, n => n.Name == "4101");
            Assert.Null(model.Notification);
        }

        [Fact]
        public void OpeningATransparentEfShowsItsBytesAsHexRows()
        {
            var page = Browser(out var model);
            Open(page, model, "4101");
            var popup = OpenFile(page, model, "4111");
            try
            {
                var file = (FileViewPopupViewModel)popup.BindingContext;
                byte[] data = Convert.FromHexString(Data("3F00/4101/4111"));
                Assert.Equal(data.Length, file.FileFCP.FileSize);
                Assert.Equal(data, file.File);
                var rows = Assert.Single(file.ContentHexViewList).Rows;
                // One row per 16 bytes, rounded up: 20 bytes would give (20+15)/16 = 2 rows.
                Assert.Equal((data.Length + 15) / 16, rows.Count);
                Assert.Equal(new[] { "0000", "0010" }, rows.Select(r => r.Address).Take(2));
                Assert.Equal(data[0].ToString("X2"), rows[0].C0);
                Assert.Equal(data[16].ToString("X2"), rows[1].C0);
                // A byte shows as two hex digits, so - marks a cell with no byte: the file ends
                // before its 32nd byte, yet it has a 17th because row 1 has C0.
                Assert.Equal("-", rows[1].CF);
                Assert.Equal(Encoding.ASCII.GetString(data, 0, 16), rows[0].Dump);
                var texts = CardManagerHost.Texts(popup);
                Assert.Contains("/4101/4111", texts);
                Assert.Contains(Encoding.ASCII.GetString(data, 0, 16), texts);
                Assert.Contains($"Size: {data.Length}", texts);
                Assert.DoesNotContain("[Dismiss]", texts); // no notification shown
                Assert.Null(file.Notification);

                // Save writes the content through the app's IFileSaver
                file.AppStorageDirectory = Directory.CreateTempSubdirectory().FullName;
                Click(popup, "Save");
                // The test polls up to ten seconds for the notification before looking for the
                // saved file.
                Assert.True(SpinWait.SpinUntil(() => file.Notification != null, 10000));
                // Exactly one file in the fresh folder may match the File_4111_ pattern, and it
                // must hold the EF's bytes unchanged.
                Assert.Equal(data, File.ReadAllBytes(Assert.Single(Directory.GetFiles(file.AppStorageDirectory, "File_4111_*.txt"))));
                Directory.Delete(file.AppStorageDirectory, true);
            }
            finally { Click(popup, "OK"); }
            Assert.Empty(page.GetVisualTreeDescendants().OfType<FileViewPopup>());
        }

        [Fact]
        public void CreatingAFolderAndAFileAndDeletingThemChangesTheListing()
        {
            var page = Browser(out var model);
            Open(page, model, "4101");
            var before = model.MyNodes.Select(n => n.Name).ToList();

            Click(page, "New folder");
            Click(page, "New file");
            // New folder adds DF 1000 and New file adds EF 1001; sorting both sides compares the
            // names regardless of where the new entries land.
            Assert.Equal(before.Concat(new[] { "1000", "1001" }).OrderBy(n => n), model.MyNodes.Select(n => n.Name).OrderBy(n => n));
            Assert.Equal("DF", model.MyNodes.Single(n => n.Name == "1000").Tag);
            Assert.Equal("32 bytes", model.MyNodes.Single(n => n.Name == "1001").Text);
            Assert.Equal("/4101", model.CurrentDir);

            Select(page, model, "1001");
            Click(page, "Delete");
            Select(page, model, "1000");
            Click(page, "Delete");
            Assert.Equal(before, model.MyNodes.Select(n => n.Name));
            Assert.Null(model.Notification);
        }

        [Fact]
        public void AFileCreatedInANewFolderOpensAsAnEfWithItsContent()
        {
            var page = Browser(out var model);
            Open(page, model, "4101");
            Click(page, "New folder");
            Open(page, model, "1000");
            try
            {
                Click(page, "New file"); // not under 1000, the folder's own FID
                Assert.Equal(new[] { ("..", "DF", ".."), ("1001", "EF", "32 bytes") }, model.MyNodes.Select(n => (n.Name, n.Tag, n.Text)));
                var popup = OpenFile(page, model, "1001");
                var file = (FileViewPopupViewModel)popup.BindingContext;
                Assert.Equal((ushort)0x1001, file.FileFCP.FID);
                Assert.Equal(new byte[32], file.File);
                Click(popup, "OK");
            }
            finally
            {
                // Going up and deleting DF 1000 in finally restores 4101 for the other tests, even
                // when a check fails.
                Open(page, model, "..");
                Select(page, model, "1000");
                Click(page, "Delete");
            }
        }

        [Fact]
        public void AnEfWithoutReadAccessShowsTheCardsError()
        {
            // a fresh card, so that no earlier test left PIN 81 verified
            CardStandIn.Restart();
            var global = CardManagerHost.Start().GlobalIni;
            // Polls up to 20 seconds until the app's card answers a PIN status query with retries
            // left; an exception while the card is not ready counts as not ready.
            Assert.True(SpinWait.SpinUntil(() => { try { return global.MyCard?.getPinStatus(0x81).RetryCount > 0; } catch (Exception) { return false; } }, 20000));
            var page = Browser(out var model);
            Open(page, model, "5015");
            var popup = OpenFile(page, model, "4002");
            try
            {
                var file = (FileViewPopupViewModel)popup.BindingContext;
                // Reading EF 4002 under DF 5015 fails with status 6982, which the popup reports
                // with the name of the failing call.
                Assert.Equal("readBinaryFile: 6982", Text(file.Notification));
                Assert.True(Shows(popup, "readBinaryFile: 6982"));
                Assert.Empty(file.ContentHexViewList);
                Assert.Equal((ushort)0x4002, file.FileFCP.FID);
                Click(popup, "Dismiss");
                Assert.Null(file.Notification);
                Assert.DoesNotContain("[Dismiss]", CardManagerHost.Texts(popup));
            }
            finally { Click(popup, "OK"); }
        }

        [Fact]
        public void DeletingAFileThatIsNoLongerThereShowsTheCardsError()
        {
            var page = Browser(out var model);
            Open(page, model, "4101");
            // No folder was created first in this test, so the new file takes FID 1000.
            Click(page, "New file");
            Select(page, model, "1000");
            // the file goes away behind the page's back
            var card = CardManagerHost.Shell.GlobalIni.MyCard;
            // Goes around the page straight to the card the app uses, so the page still lists
            // 1000.
            Assert.True(card.SelectFilePath("/4101").Success && card.deleteFile("1000").Success);

            Click(page, "Delete");

            Assert.Equal("deleteFile: 6A82", Text(model.Notification));
            Assert.True(Shows(page, "deleteFile: 6A82"));
            Assert.DoesNotContain(model.MyNodes, n => n.Name == "1000");
        }

        [Fact]
        public void EnteringAFolderThatIsNoLongerThereShowsTheCardsErrorAndTheMF()
        {
            var page = Browser(out var model);
            Open(page, model, "4101");
            Click(page, "New folder");
            Select(page, model, "1000");
            var card = CardManagerHost.Shell.GlobalIni.MyCard;
            Assert.True(card.SelectFilePath("/4101").Success && card.deleteFile("1000").Success);

            // Entering the vanished DF fails at SELECT; the page falls back to the MF and reports
            // the full path with the status word.
            Click(page, "Open folder");

            Assert.Equal("/", model.CurrentDir);
            Assert.Contains(model.MyNodes, n => n.Name == "4101");
            Assert.Equal("SELECT /4101/1000: 6A82", Text(model.Notification));
            Assert.True(Shows(page, "SELECT /4101/1000: 6A82"));
        }
    }
}
