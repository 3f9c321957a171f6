/*
 * Page that sends hex APDUs from a script editor to the view model's card and shows DebugMessages
 * output. The constructor sets the view model, then Init wires the editor and pickers. OnAppearing
 * and OnDisappearing pair the output subscription and the script file watcher. Scripts come from a
 * file picker or a recent-paths picker and are reloaded when their file changes. The output can be
 * saved through IFileSaver to a picked path.
 */
using System.Collections;
using System.Text;
using CardManager.Classes;
using CardManager.ViewModels;
using CommunityToolkit.Maui.Storage;
using libSmartCard;
using libSmartCard.Utility;

namespace CardManager.Views;

public partial class SmartApdu : BasePage
{
    public SmartApduViewModel Model
    {
        set => DataContext = value;
    }

    public SmartApdu(IFileSaver fileSaver) : base(fileSaver)
    {
        InitializeComponent();
        Model = new SmartApduViewModel();
        Init();
    }

    /// <summary>
    /// Order matters: the view model must be set up before SmartAPDU_Initial runs. The output handler
    /// is attached by OnAppearing only (paired with OnDisappearing), so each line arrives once.
    /// </summary>
    protected override void Init()
    {
        DebugMessages.Singleton.Info(Lloc.L("page_loaded", "SmartAPDU"), DebugMessages.Object.App);
        // Subscribed once per page, so the save controls track whether the output has any text.
        OutputEditor.TextChanged += OutputEditor_TextChanged;
        // Both path lists are static on SmartApduViewModel, so every page instance shows the same
        // entries, including scripts added by OpenScript.
        SavePicker.SetItems(SmartApduViewModel.savePaths, PickerSave_Changed);
        LoadScriptPicker.SetItems(SmartApduViewModel.scriptPaths, PickerLoadScript_Changed);
        (DataContext as BaseViewModel)?.SetPage(this);
        SmartAPDU_Initial();
        ((DataContext as SmartApduViewModel)?._smartCard?.Logger as SmartApduLogger)?.ClearLogs();
    }

    private void ChangeReadonlyForOutput(bool isReadOnly)
    {
        if (isReadOnly)
        {
            OutputScrollView.BackgroundColor = Colors.Silver;
            OutputEditor.BackgroundColor = Colors.Silver;
            OutputEditor.TextColor = Colors.Gray;
        }
        else
        {
            OutputScrollView.BackgroundColor = Colors.White;
            OutputEditor.BackgroundColor = Colors.White;
            OutputEditor.TextColor = Colors.Black;
        }
        OutputEditor.IsReadOnly = isReadOnly;
        // While editable, the scroll view ignores input so the editor gets it; when read-only, the
        // scroll view takes the touches.
        OutputScrollView.InputTransparent = !isReadOnly;
    }

    private void OutputEditor_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Example: empty or null output disables saving, and one character enables it;
        // SmartAPDU_Initial calls this with null event args, which are not read.
        if (OutputEditor.Text != null && OutputEditor.Text.Length >= 1)
        {
            SavePicker.IsEnabled = true;
            ButtonSaveOutput.IsEnabled = true;
        }
        else
        {
            SavePicker.IsEnabled = false;
            ButtonSaveOutput.IsEnabled = false;
        }
    }

    private void ButtonSend_Clicked(object? sender, EventArgs e) => ButtonSend();

    /// <summary>
    /// Dispatch runs the append on the page's dispatcher, so lines raised off the UI thread can
    /// update the editor.
    /// </summary>
    private void SmartAPDU_OutputAdd(object? sender, SmartAPDUEventArgs e) => Dispatcher.Dispatch(() => OutputEditor.AppendLine(e.Output));

    private void ButtonClearOutput_Clicked(object? sender, EventArgs e) => ResetOutputAndScript();
    private void ButtonOpenScript_Clicked(object? sender, EventArgs e) => OpenScript();
    private void PickerLoadScript_Changed(object? sender, EventArgs e) => PickLoadScript(true);
    private void PickerSave_Changed(object? sender, EventArgs e) => PickerSave();

    protected override void OnAppearing()
    {
        // Subscribing here and unsubscribing in OnDisappearing keeps one handler while the page is
        // shown, so a page that appears twice does not get each line twice. The logs are also
        // cleared on every appearance; this does nothing when there is no card or its logger is
        // not a SmartApduLogger.
        DebugMessages.Singleton.OnAdd += SmartAPDU_OutputAdd;
        ((DataContext as SmartApduViewModel)?._smartCard?.Logger as SmartApduLogger)?.ClearLogs();
        BeginWatchFile();

        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        DebugMessages.Singleton.OnAdd -= SmartAPDU_OutputAdd;
        EndWatchFile();

        base.OnDisappearing();
    }

    /// <summary>
    /// Landscape puts the script in a 300-wide column with unset height; portrait gives it height
    /// 100 and unset width; an Unknown orientation leaves the layout as it was.
    /// </summary>
    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        switch (DeviceDisplay.MainDisplayInfo.Orientation)
        {
            case DisplayOrientation.Landscape:
                ScriptContainer.Margin = new Thickness(8, 0, 0, 0);
                ScriptContainer.WidthRequest = 300;
                ScriptContainer.HeightRequest = -1;
                ScriptButtonSend.VerticalOptions = LayoutOptions.End;
                ScriptButtonSend.HorizontalOptions = LayoutOptions.Fill;
                break;
            case DisplayOrientation.Portrait:
                ScriptContainer.Margin = new Thickness(0,4);
                ScriptContainer.WidthRequest = -1;
                ScriptContainer.HeightRequest = 100;
                ScriptButtonSend.VerticalOptions = LayoutOptions.Fill;
                ScriptButtonSend.HorizontalOptions = LayoutOptions.End;
                break;
        }
    }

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
            // All whitespace is dropped, including a trailing carriage return. The line "00 A4 04
            // 00\r" becomes "00A40400", four bytes, and is sent, while "00A4" gives two bytes and
            // is reported.
            string hex = string.Concat(line.Where(c => !char.IsWhiteSpace(c)));
            if (hex.Length == 0) continue;
            byte[] apdu = libPCSC.HelperClass.HexStringToByte(hex);
            if (apdu == null || apdu.Length < 4) { Report(Lloc.L("no_apdu", "Not an APDU (hex), not sent: ") + line.Trim()); continue; }
            // A failing transmit is reported with its hex, and the loop carries on with the next
            // line.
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
        // A path already in the list is not added twice.
        if (!SmartApduViewModel.scriptPaths.Contains(file.FullPath)) SmartApduViewModel.scriptPaths.Add(file.FullPath);
        // Reselecting the current item would not change the index and so would raise no event,
        // which is why the script is loaded directly.
        if (Equals(LoadScriptPicker.SelectedItem, file.FullPath)) PickLoadScript(true);
        else LoadScriptPicker.SelectedItem = file.FullPath;
    }

    /// <summary>Loads the script picked in LoadScriptPicker; watch: follow that file's changes from now on.</summary>
    private void PickLoadScript(bool watch)
    {
        if (LoadScriptPicker.SelectedItem is not string path) return;
        // On an IOException the message goes to the output and the script keeps its previous text;
        // watching still starts.
        try { _model.Script = File.ReadAllText(path); }
        catch (IOException ex) { Report(ex.Message); }
        // The watcher's callback passes false, so a reload does not recreate the watcher that
        // triggered it.
        if (watch) BeginWatchFile();
    }

    /// <summary>Writes the output through IFileSaver to the save path picked in SavePicker (else the first one).</summary>
    private async void PickerSave()
    {
        // With nothing picked, the first save path is used.
        string path = SavePicker.SelectedItem as string ?? SmartApduViewModel.savePaths[0] as string;
        var result = await _fileSaver.SaveAsync(path, new MemoryStream(Encoding.UTF8.GetBytes(OutputEditor.Text ?? "")), CancellationToken.None);
        Report(result.IsSuccessful ? Lloc.L("output_saved", "Output saved: ") + result.FilePath : result.Exception.Message);
    }

    /// <summary>Reloads the picked script whenever its file changes on disk.</summary>
    private void BeginWatchFile()
    {
        // Disposing the previous watcher first keeps at most one file followed.
        EndWatchFile();
        if (LoadScriptPicker.SelectedItem is not string path) return;
        watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileName(path));
        // FileSystemWatcher raises Changed on a thread-pool thread, hence the dispatch; one save
        // can raise several events, and each one rereads the file.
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
    public static void SetItems(this Picker picker, IList items, EventHandler changed)
    {
        // Each call adds another handler, so calling it twice on one picker runs changed twice per
        // selection.
        picker.ItemsSource = items;
        picker.SelectedIndexChanged += changed;
    }

    /// <summary>Appends a line to the editor's text.</summary>
    public static void AppendLine(this Editor editor, string line) => editor.Text += line + "\n";
}
