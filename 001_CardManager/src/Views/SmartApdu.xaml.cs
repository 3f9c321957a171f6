using CardManager.Classes;
using CardManager.ViewModels;
using CommunityToolkit.Maui.Storage;
using libSmartCard;
using libSmartCard.Utility;

namespace CardManager.Views;

public partial class SmartApdu : BasePage
{
    /// <summary>
    /// Write-only: assigning it sets DataContext, and Init reads the view model back from
    /// DataContext.
    /// </summary>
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
        OutputEditor.TextChanged += OutputEditor_TextChanged;
        SavePicker.I(SmartApduViewModel.savePaths, PickerSave_Changed);
        LoadScriptPicker.I(SmartApduViewModel.scriptPaths, PickerLoadScript_Changed);
        (DataContext as BaseViewModel)?.I(this);
        SmartAPDU_Initial();
        ((DataContext as SmartApduViewModel)?._smartCard?.Logger as SmartApduLogger)?.ClearLogs();
    }

    /// <summary>
    /// Read-only output is drawn greyed, and the scroll view takes touches only while the editor is
    /// read-only.
    /// </summary>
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
        OutputScrollView.InputTransparent = !isReadOnly;
    }

    /// <summary>
    /// Saving is offered only while the output holds at least one character; null and empty both
    /// disable it.
    /// </summary>
    private void OutputEditor_TextChanged(object? sender, TextChangedEventArgs e)
    {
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
    /// DebugMessages may raise OnAdd off the UI thread, so the output update is marshalled through
    /// the Dispatcher.
    /// </summary>
    private void SmartAPDU_OutputAdd(object? sender, SmartAPDUEventArgs e) => Dispatcher.Dispatch(() => OutputEditor.R(e.Output));

    private void ButtonClearOutput_Clicked(object? sender, EventArgs e) => ResetOutputAndScript();
    private void ButtonOpenScript_Clicked(object? sender, EventArgs e) => OpenScript();
    private void PickerLoadScript_Changed(object? sender, EventArgs e) => PickLoadScript(true);
    private void PickerSave_Changed(object? sender, EventArgs e) => PickerSave();

    protected override void OnAppearing()
    {
        DebugMessages.Singleton.OnAdd += SmartAPDU_OutputAdd;
        ((DataContext as SmartApduViewModel)?._smartCard?.Logger as SmartApduLogger)?.ClearLogs();
        BeginWatchFile();

        base.OnAppearing();
    }

    /// <summary>
    /// Unsubscribing here keeps a hidden page from receiving debug output and stops the file watch
    /// that OnAppearing started.
    /// </summary>
    protected override void OnDisappearing()
    {
        DebugMessages.Singleton.OnAdd -= SmartAPDU_OutputAdd;
        EndWatchFile();

        base.OnDisappearing();
    }

    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        switch (DeviceDisplay.MainDisplayInfo.Orientation)
        {
            case DisplayOrientation.Landscape:
                ScriptContainer.Margin = new Thickness(8, 0, 0, 0);
                ScriptContainer.WidthRequest = 300;
                // A size of -1 clears the fixed request so the layout sizes the container itself.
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
}
