using System.Collections;
using System.Text;
using CardManager.Classes;
using CardManager.ViewModels;
using libSmartCard.Utility;

namespace CardManager.Views;

/// <summary>
/// The Smart APDU page's work: the script goes line by line to the current card (its Logger writes each command and
/// answer to the output through DebugMessages); script files are opened, picked again and followed; the output is saved.
/// </summary>
public partial class SmartApdu
{
    private FileSystemWatcher watcher;

    /// <summary>The other version's (WPF) name of BindingContext.</summary>
    public object DataContext { get => BindingContext; set => BindingContext = value; }

    private SmartApduViewModel _model => DataContext as SmartApduViewModel;

    private static void Report(string text) => DebugMessages.Singleton.Info(text, DebugMessages.Object.App);

    /// <summary>Saving starts as the (empty) output allows.</summary>
    private void SmartAPDU_Initial() => OutputEditor_TextChanged(OutputEditor, null);

    /// <summary>Sends each non-empty line (hex, blanks allowed) as one APDU; a line that is not one is reported, not sent.</summary>
    private void ButtonSend()
    {
        var card = _model._smartCard;
        if (card == null) { Report(Lloc.L("no_card", "No card")); return; }
        foreach (string line in (_model.Script ?? "").Split('\n'))
        {
            string hex = string.Concat(line.Where(c => !char.IsWhiteSpace(c)));
            if (hex.Length == 0) continue;
            byte[] apdu = libPCSC.HelperClass.HexStringToByte(hex);
            if (apdu == null || apdu.Length < 4) { Report(Lloc.L("no_apdu", "Not an APDU (hex), not sent: ") + line.Trim()); continue; }
            try { card.Transmit(apdu); }
            catch (Exception ex) { Report(hex + ": " + ex.Message); }
        }
    }

    private void ResetOutputAndScript()
    {
        OutputEditor.Text = "";
        _model.Script = "";
    }

    /// <summary>The picked file joins the recent scripts and is loaded (and followed) through LoadScriptPicker.</summary>
    private async void OpenScript()
    {
        var file = await FilePicker.Default.PickAsync();
        if (file == null) return;
        if (!SmartApduViewModel.scriptPaths.Contains(file.FullPath)) SmartApduViewModel.scriptPaths.Add(file.FullPath);
        if (Equals(LoadScriptPicker.SelectedItem, file.FullPath)) PickLoadScript(true);
        else LoadScriptPicker.SelectedItem = file.FullPath;
    }

    /// <summary>Loads the script picked in LoadScriptPicker; watch: follow that file's changes from now on.</summary>
    private void PickLoadScript(bool watch)
    {
        if (LoadScriptPicker.SelectedItem is not string path) return;
        try { _model.Script = File.ReadAllText(path); }
        catch (IOException ex) { Report(ex.Message); }
        if (watch) BeginWatchFile();
    }

    /// <summary>Writes the output through IFileSaver to the save path picked in SavePicker (else the first one).</summary>
    private async void PickerSave()
    {
        string path = SavePicker.SelectedItem as string ?? SmartApduViewModel.savePaths[0] as string;
        var result = await _fileSaver.SaveAsync(path, new MemoryStream(Encoding.UTF8.GetBytes(OutputEditor.Text ?? "")), CancellationToken.None);
        Report(result.IsSuccessful ? Lloc.L("output_saved", "Output saved: ") + result.FilePath : result.Exception.Message);
    }

    /// <summary>Reloads the picked script whenever its file changes on disk.</summary>
    private void BeginWatchFile()
    {
        EndWatchFile();
        if (LoadScriptPicker.SelectedItem is not string path) return;
        watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileName(path));
        watcher.Changed += (s, e) => Dispatcher.Dispatch(() => PickLoadScript(false));
        watcher.EnableRaisingEvents = true;
    }

    private void EndWatchFile()
    {
        watcher?.Dispose();
        watcher = null;
    }
}

/// <summary>The other version's short view extensions used by the page.</summary>
internal static class SmartApduExtensions
{
    /// <summary>Shows the items in the picker and calls changed on each new selection.</summary>
    public static void I(this Picker picker, IList items, EventHandler changed)
    {
        picker.ItemsSource = items;
        picker.SelectedIndexChanged += changed;
    }

    /// <summary>Appends a line to the editor's text.</summary>
    public static void R(this Editor editor, string line) => editor.Text += line + "\n";
}
