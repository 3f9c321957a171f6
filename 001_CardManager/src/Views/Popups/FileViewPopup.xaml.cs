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

    public string Title { set => titlePanel.Text = value; }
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
    /// Shows the file fID of the DF aFID (a path from the MF) as the card gives it; saving goes through
    /// fileSaver (model.fileSaver).
    /// </summary>
    public FileViewPopup(IFileSaver fileSaver, SmartCard myCard, string aFID, string fID)
    {
        InitializeComponent();
        Model = new FileViewPopupViewModel { fileSaver = fileSaver };
        MyCard = myCard;
        AFID = aFID;
        FID = fID;
        FileView = true;
        ((FileViewPopupViewModel)BindingContext).ReadFile();
    }

    private void DismissNotification_Clicked(object? sender, EventArgs e)
    {
        ((FileViewPopupViewModel)BindingContext!).Notification = null;
    }

    /// <summary>
    /// Nothing happens when FileContent is null or empty. Saves the content through the file saver
    /// into AppStorageDirectory and shows where it went (or why not) as the notification.
    /// </summary>
    private async void ButtonSave_Clicked(object? sender, EventArgs e)
    {
        var model = (FileViewPopupViewModel)BindingContext!;
        if (string.IsNullOrEmpty(model.FileContent))
            return;

        // A result shorter or longer than requestedFileLen gets the "Partial_File_" prefix, for
        // example File_4111_2024-01-31_12-00-00.txt.
        var fileResult = await model.fileSaver.SaveAsync(Path.Combine(model.AppStorageDirectory, $"{(model.File!.Length != model.requestedFileLen ? "Partial_File_": "")}File_{model.FID}{(model.isEf ? "" : $"_{model.AFID}")}_{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt"), new MemoryStream(model.File), CancellationToken.None);
        model.Notification = fileResult.IsSuccessful ? new Notification($"File saved: {fileResult.FilePath}", true, NotificationType.Success)
            : new Notification(fileResult.Exception.Message, true, NotificationType.Fail);
    }

    private void ButtonOk_Clicked(object sender, EventArgs e) => Close();
}
