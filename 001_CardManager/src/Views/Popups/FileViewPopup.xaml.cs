using CardManager.Classes;
using CardManager.ViewModels;
using CommunityToolkit.Maui.Storage;
using libSmartCard;
using libSmartCard.Types;

namespace CardManager.Views.Popups;

public partial class FileViewPopup : BasePopup
{
    public FileViewPopupViewModel Model
    {
        set => this.BindingContext = value;
    }

    public string Title { set => titlePanel.Title = value; }
    public SmartCard MyCard
    {
        set => ((FileViewPopupViewModel)BindingContext!).MyCard = value;
    }

    public string AFID
    {
        set
        {
            ((FileViewPopupViewModel)BindingContext!).AFID = value;
        }
    }

    public string FID
    {
        set => ((FileViewPopupViewModel)BindingContext!).FID = value;
    }

    public bool FileView { set => TitleTabViewPanel.IsVisible = value; }

    public FCP FileFCP
    {
        set
        {
            ((FileViewPopupViewModel)BindingContext!).FileFCP = value;
        }
    }

    public HexView ControlParameterHexView { set => ((FileViewPopupViewModel)BindingContext!).ControlParameterHexView = value; }

    public HexView AccessRightsHexView { set => ((FileViewPopupViewModel)BindingContext!).AccessRightsHexView = value; }
    public List<HexView> ContentHexViewList { set => ((FileViewPopupViewModel)BindingContext!).ContentHexViewList = value; }

    /// <summary>
    /// fileSaver is not stored here; saving goes through model.fileSaver.
    /// </summary>
    public FileViewPopup(IFileSaver fileSaver, SmartCard myCard, string aFID, string fID)
    {
        InitializeComponent();
        MyCard = myCard;
        AFID = aFID;
        FID = fID;
        FileView = true;
    }

    private void InitPropertiesTab()
    {
        TitleTabView.R(PropertiesTabItem);
    }

    private void InitControlParameterTab()
    {
        var model = (FileViewPopupViewModel)BindingContext!;
        int startIndex = 0;
        foreach (HexLine hexLine in model.ControlParameterHexView.HexLines)
        {
            for (int i = startIndex; i < startIndex + hexLine.Data.Length; i++)
            {
                var selectionColor = hexLine.SelectionColor;
                // Index 0 is the first byte of each line, because startIndex is always zero, so
                // every line's first byte is highlighted violet.
                if (i == 0)
                    selectionColor = Colors.Violet;

                ControlParameterTabItem.I(hexLine.Data[i], hexLine.AsciiChars[i], hexLine.Address, hexLine.TextColor, hexLine.BackgroundColor, selectionColor);
            }
            startIndex = 0;
        }
    }

    private void InitAccessRightsTab()
    {
        var model = (FileViewPopupViewModel)BindingContext!;
        int startIndex = 0;
        foreach (HexLine hexLine in model.AccessRightsHexView.HexLines)
        {
            for (int i = startIndex; i < startIndex + hexLine.Data.Length; i++)
            {
                var selectionColor = hexLine.SelectionColor;
                if (i == 0)
                    selectionColor = Colors.Violet;
                AccessRightsTabItem.I(hexLine.Data[i], hexLine.AsciiChars[i], hexLine.Address, hexLine.TextColor, hexLine.BackgroundColor, selectionColor);
            }
            startIndex = 0;
        }
    }

    private void InitContentTab()
    {
        var model = (FileViewPopupViewModel)BindingContext!;
        int startIndex = 0;
        foreach (HexView HexView in model.ContentHexViewList)
        {
            foreach (HexLine hexLine in HexView.HexLines)
            {
                for (int i = startIndex; i < startIndex + hexLine.Data.Length; i++)
                {
                    var selectionColor = hexLine.SelectionColor;
                    if (i == 0)
                        selectionColor = Colors.Violet;
                    ContentTabItem.I(hexLine.Data[i], hexLine.AsciiChars[i], hexLine.Address, hexLine.TextColor, hexLine.BackgroundColor, selectionColor);
                }
                startIndex = 0;
            }
        }
        // Runs after the content rows are built and clears the read flag.
        model.ReadFile.S(false);
    }

    private void DismissNotification_Clicked(object? sender, EventArgs e)
    {
        Notification notification = new Notification(DismissNotification);
        notification.P(ContentTabViewNotification);
    }

    /// <summary>
    /// Nothing happens when FileContent is null or empty. Button1 saves and asks for a folder first
    /// if the download path is not accessible; Button2 saves without that check.
    /// </summary>
    private async void ButtonSave_Clicked(object? sender, EventArgs e)
    {
        var model = (FileViewPopupViewModel)BindingContext!;
        if (string.IsNullOrEmpty(model.FileContent))
            return;

        Menu fileSaveMenu = new Menu(Lloc.L("file", "File"), new List<Menu> { new Menu(Lloc.L("save", "Speichern")) { matIcon = "save" },  new Menu(Lloc.L("save_as", "Speichern unter"))});
        DialogResults result = await DialogManager.Singleton.MenuAsync(fileSaveMenu);
        var cancellationTokenSource = new CancellationTokenSource();

        if (result == DialogResults.Button1)
        {
            if (!model.IsDownloadPathAccessible)
            {
                FolderPickerResult pickerResult = await FolderPicker.Default.PickAsync(default);
                if (!pickerResult.IsSuccessful)
                {
                    Messages.I(Lloc.L("failed_pick_directory", "Failed to pick a directory"));
                }
                else
                {
                    model.AppStorageDirectory = pickerResult.Folder.Path;
                    // A result shorter or longer than requestedFileLen gets the "Partial_File_"
                    // prefix. The AFID is appended only when the file is not an EF, for example
                    // File_0101_3F00_2024-01-31_12-00-00.txt.
                    var fileResult = await model.fileSaver.SaveAsync($"{(model.File!.Length != model.requestedFileLen ? "Partial_File_": "")}File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt", new MemoryStream(model.File), cancellationTokenSource.Token);
                    // EnsureSuccess throws when the save failed, so no notification is shown on
                    // failure.
                    fileResult.EnsureSuccess();
                    // This path omits the Partial_ prefix, and DateTime.Now is read again, so it
                    // can differ from the saved name when the seconds roll over.
                    ServiceManager.Singleton.ShowMediaNotification($"{Path.Combine(model.AppStorageDirectory, $"File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt")}", Lloc.L("file_saved", "Datei wurde gespeichert"));
                }
            }
            else
            {
                var fileResult = await model.fileSaver.SaveAsync($"{(model.File!.Length != model.requestedFileLen ? "Partial_File_": "")}File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt", new MemoryStream(model.File), cancellationTokenSource.Token);
                fileResult.EnsureSuccess();
                ServiceManager.Singleton.ShowMediaNotification($"{Path.Combine(model.AppStorageDirectory, $"File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt")}", Lloc.L("file_saved", "Datei wurde gespeichert"));
            }
        }
        else if (result == DialogResults.Button2)
        {
            var fileResult = await model.fileSaver.SaveAsync($"{(model.File!.Length != model.requestedFileLen ? "Partial_File_": "")}File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt", new MemoryStream(model.File), cancellationTokenSource.Token);
            fileResult.EnsureSuccess();
            ServiceManager.Singleton.ShowMediaNotification($"{Path.Combine(model.AppStorageDirectory, $"File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt")}", Lloc.L("file_saved", "Datei wurde gespeichert"));
        }
    }

    private void ButtonOk_Clicked(object sender, EventArgs e) => Close();
}
