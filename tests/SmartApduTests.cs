/*
 * These tests drive the Smart APDU page through the host shell. Each test takes the page, its view
 * model and its output editor from Page, then changes them only inside HostDispatcher actions and
 * checks the result by reading the output one line at a time. Sending, clearing and saving are
 * exercised through button clicks and picker selections. The platform file picker is swapped
 * through reflection, so opening a script needs no dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CardManager.ViewModels;
using CardManager.Views;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Smart APDU page as the shell creates it (stubs/MauiHost), sending to the card stand-in in the first vpcd reader.
    /// </summary>
    public class SmartApduTests
    {
        /// <summary>
        /// Takes the model from BindingContext and then clicks Clear, so each test begins with an
        /// empty script and output.
        /// </summary>
        static SmartApdu Page(out SmartApduViewModel model, out Editor output)
        {
            var page = (SmartApdu)CardManagerHost.Show("SmartAPDUItem");
            model = (SmartApduViewModel)page.BindingContext;
            output = page.FindByName<Editor>("OutputEditor");
            HostDispatcher.Instance.Dispatch(() => Click(page, "Clear"));
            return page;
        }

        /// <summary>
        /// Single throws when there is no button with exactly this text, or when more than one has
        /// it.
        /// </summary>
        static void Click(Page page, string text) =>
            page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text).SendClicked();

        /// <summary>
        /// Setting the script and clicking Send happen in one dispatched action, so the click sees
        /// the new script; callers read the output directly afterwards, without WaitFor.
        /// </summary>
        static void Send(SmartApdu page, SmartApduViewModel model, string script) =>
            HostDispatcher.Instance.Dispatch(() => { model.Script = script; page.FindByName<Button>("ScriptButtonSend").SendClicked(); });

        /// <summary>
        /// RemoveEmptyEntries drops blank lines, such as the one after a trailing newline.
        /// </summary>
        static string[] Lines(Editor output) => output.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Polls every 100 ms, up to seconds*10 times (100 with the default), then checks once more
        /// so the answer reflects the final state; with 0 seconds it is a single check.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        /// <summary>Stands in for the platform's file dialog: it picks the given file.</summary>
        class PickFile(string path) : IFilePicker
        {
            /// <summary>
            /// Ignores the options; both methods hand back the same path, PickMultipleAsync as a
            /// one-element list.
            /// </summary>
            public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(new FileResult(path));
            public Task<System.Collections.Generic.IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) =>
                Task.FromResult<System.Collections.Generic.IEnumerable<FileResult>>(new[] { new FileResult(path) });
        }

        /// <summary>
        /// Calls the non-public static FilePicker.SetDefault; tests pass null in their finally
        /// block to undo the swap.
        /// </summary>
        static void SetFilePicker(IFilePicker picker) =>
            typeof(FilePicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { picker });

        [Fact]
        public void Send_TwoLineScriptShowsEachCommandWithItsAnswerOnce()
        {
            var page = Page(out var model, out var output);
            Assert.False(page.FindByName<Button>("ButtonSaveOutput").IsEnabled);

            // The second line has spaces between bytes, and the expected output shows it echoed
            // without them.
            Send(page, model, "00A4000C023F00\n00 A4 02 0C 02 DE AD");

            Assert.Equal(new[] { "> 00A4000C023F00", "< SW 9000", "> 00A4020C02DEAD", "< SW 6A82" }, Lines(output));
            Assert.True(page.FindByName<Button>("ButtonSaveOutput").IsEnabled);

            // Clear also empties the script and disables SavePicker, not just the output.
            HostDispatcher.Instance.Dispatch(() => Click(page, "Clear"));
            Assert.Equal("", output.Text);
            Assert.Equal("", model.Script);
            Assert.False(page.FindByName<Picker>("SavePicker").IsEnabled);
        }

        [Fact]
        public void Send_ALineThatIsNotHexIsReportedAndNotSent()
        {
            var page = Page(out var model, out var output);

            // XY makes the first line not hex; it is reported by its text, and only the second
            // line gets a ">" echo.
            Send(page, model, "00A4000C02XY00\n00A4000C023F00");

            var lines = Lines(output);
            Assert.Contains("00A4000C02XY00", Assert.Single(lines, l => l.StartsWith("Not an APDU")));
            Assert.Equal(new[] { "> 00A4000C023F00" }, lines.Where(l => l.StartsWith(">")));
        }

        [Fact]
        public void Save_TheOutputLandsInTheFilePickedAsTarget()
        {
            var page = Page(out var model, out var output);
            // A GUID in the name makes sure no earlier file is overwritten.
            string file = Path.Combine(Path.GetTempPath(), "smartapdu-" + Guid.NewGuid() + ".txt");
            try
            {
                Send(page, model, "00A4000C023F00");
                string shown = output.Text;
                HostDispatcher.Instance.Dispatch(() =>
                {
                    // savePaths is static and shared, so the finally block removes the entry
                    // again.
                    SmartApduViewModel.savePaths.Add(file);
                    page.FindByName<Picker>("SavePicker").SelectedItem = file;
                });

                Assert.True(WaitFor(() => output.Text.Contains("Output saved: " + file)));
                // The text was captured before the save, so the saved message itself must not be
                // in the file.
                Assert.Equal(shown, File.ReadAllText(file));
            }
            finally
            {
                SmartApduViewModel.savePaths.Remove(file);
                File.Delete(file);
            }
        }

        [Fact]
        public void OpenScript_FillsTheScriptFollowsTheFileAndRecentScriptsReload()
        {
            var page = Page(out var model, out var output);
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            try
            {
                File.WriteAllText(first, "00A4000C023F00\n");
                File.WriteAllText(second, "00B0000000\n");
                SetFilePicker(new PickFile(first));
                HostDispatcher.Instance.Dispatch(() => Click(page, "Open script"));
                Assert.True(WaitFor(() => model.Script == "00A4000C023F00\n"));

                File.WriteAllText(first, "00A4000C022F02\n");
                // Only the file on disk changed here, so this waits for the model to pick up the
                // new content.
                Assert.True(WaitFor(() => model.Script == "00A4000C022F02\n"), "the script did not follow its file");

                SetFilePicker(new PickFile(second));
                HostDispatcher.Instance.Dispatch(() => Click(page, "Open script"));
                Assert.True(WaitFor(() => model.Script == "00B0000000\n"));
                HostDispatcher.Instance.Dispatch(() => page.FindByName<Picker>("LoadScriptPicker").SelectedItem = first);
                // Choosing the first file from the recent list gives its rewritten content, not
                // the text it had when first opened.
                Assert.Equal("00A4000C022F02\n", model.Script);
            }
            finally
            {
                SetFilePicker(null);
                File.Delete(first);
                File.Delete(second);
            }
        }
    }
}
