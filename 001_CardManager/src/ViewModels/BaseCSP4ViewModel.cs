using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using CardManager.Classes;
using CardManager.Constants;
namespace CardManager.ViewModels;

/// <summary>
/// State for the key-container page. Each section property raises a change only when a different
/// reference is assigned.
/// </summary>
public class BaseCSP4ViewModel : INotifyPropertyChanged
{
    public Global GlobalIni;

    public class SubmenuItem
    {
        private string _id;
        public string Id { get => _id; set => _id = value; }
        private string _name;
        public string Name { get => _name; set => _name = value; }
    }
    private List<SubmenuItem> submenu = new() { new() { Id = "1", Name = "CSP config" }, new() { Id = "2", Name = "TSEC file" }, new() { Id = "3", Name = "Map file" }, new() { Id = "4", Name = "File system" } };
    public List<SubmenuItem> Submenu { get => submenu; set { if (submenu != value) { submenu = value; OnPropertyChanged("Submenu"); } } }
    private SubmenuItem selectedSubmenu;
    public SubmenuItem SelectedSubmenu { get => selectedSubmenu; set { if (selectedSubmenu != value) { selectedSubmenu = value; OnPropertyChanged(nameof(SelectedSubmenu)); } } }

    /// <summary>
    /// One row of container data. Its setters store values but raise no change notification.
    /// </summary>
    public class ContainerData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty list, so AssociatedKeyList is never null unless null is assigned to
        /// it.
        /// </summary>
        public ContainerData() => _associatedKeyList = new List<KeyValuePair<string, byte>>();

        private int _index;
        public int Index { get => _index; set => _index = value; }
        private string? _name;
        public string? Name { get => _name; set => _name = value; }
        private string? _secretId;
        public string? SecretId { get => _secretId; set => _secretId = value; }
        private string? _application;
        public string? Application { get => _application; set => _application = value; }
        private byte? _pinId;
        public byte? PinId { get => _pinId; set => _pinId = value; }
        private string? _algoId;
        public string? AlgoId { get => _algoId; set => _algoId = value; }
        private string? _keyType;
        public string? KeyType { get => _keyType; set => _keyType = value; }
        private int? _size;
        public int? Size { get => _size; set => _size = value; }
        private string? _certFile;
        public string? CertFile { get => _certFile; set => _certFile = value; }
        private string? _associatedKeyContainer;
        public string? AssociatedKeyContainer { get => _associatedKeyContainer; set => _associatedKeyContainer = value; }
        private byte? _flags;
        public byte? Flags { get => _flags; set => _flags = value; }
        private bool _showButtons;
        public bool ShowButtons { get => _showButtons; set => _showButtons = value; }
        private bool _showSelectAssociatedKey;
        public bool ShowSelectAssociatedKey { get => _showSelectAssociatedKey; set => _showSelectAssociatedKey = value; }
        private List<KeyValuePair<string, byte>> _associatedKeyList;
        public List<KeyValuePair<string, byte>> AssociatedKeyList { get => _associatedKeyList; set => _associatedKeyList = value; }
        private Color? _rowColor;
        public Color RowColor { get => _rowColor; set => _rowColor = value; }

        /// <summary>The row of one container slot of the map and TSEC files.</summary>
        public ContainerData(libSmartCard.SmartCard card, libSmartCard.Utility.MiniDriverContainerInfo info) : this()
        {
            (Index, Name, SecretId, Application, PinId, AlgoId) = (info.Index, info.Guid, info.SecretId.ToString("X2"), info.Application, info.PinId, info.AlgoId.ToString("X2"));
            (KeyType, Size, CertFile, Flags) = (info.KeyType == 1 ? "RSA" : info.KeyType == 2 ? "EC" : "", info.KeySize, info.CertFile, info.MapFlags);
            AssociatedKeyContainer = info.AssociatedKey == 0 ? "" : info.AssociatedKey.ToString("X2");
            ShowButtons = ShowSelectAssociatedKey = info.Guid != "";
            RowColor = info.IsDefault ? Colors.LightGreen : Colors.White;
        }

        // INotifyPropertyChanged interface implementation
        public event PropertyChangedEventHandler PropertyChanged = null;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private byte pinID;
    public byte PinID { get => pinID; set => pinID = value; }
    /// <summary>
    /// Auto-property with no notification, so changing it does not update bound views.
    /// </summary>
    public libSmartCard.Utility.MiniDriverContainerInfo[] MyContainer { set; get; }
    /// <summary>The section chosen in the submenu: 1 config, 2 TSEC file, 3 map file, 4 file system (0: none).</summary>
    public int SelectedSubmenuIndex { get; set; }
    public bool CardConnected => GlobalIni?.MyCard != null;
    /// <summary>The other version's launcher mode (only the config section opens); this version has none.</summary>
    public bool ScriptLauncher => false;
    /// <summary>Every reader of this version is a PC/SC reader (libPCSC), so each section picks its first option again.</summary>
    public bool IsPcscReader => true;
    /// <summary>Which of the config's PIN and TSEC parts ShowCSPConfig puts in the layout (1 PIN, 2 TSEC, 3 both).</summary>
    public int SelectedPinIndex { get; set; }
    public int SelectedPinKeyIndex { get; set; }
    /// <summary>The other version's flags that choose the config frames (ShowCSPConfig); nothing sets them in this version.</summary>
    public bool CachePIN { get; set; }
    public bool IsSecureMessaging { get; set; }
    public bool IsCommandLine { get; set; }
    public bool IffyCards { get; set; }
    public bool PreferMSE { get; set; }
    public bool PreferSCP03 { get; set; }
    public bool IsMultiSCPInterface { get; set; }
    public int SelectedInterfaceIndex { get; set; }
    /// <summary>The card interface's protocol: SCP11bs, else SCP11a (ButtonProtocol_Clicked leaves SCP11bs).</summary>
    public bool ProtocolSCP11bs { get; set; } = true;
    /// <summary>Set when SCP11bs is left: the card answers with FCP, unless its last answer's tag 11 says no.</summary>
    public bool IsFcpResponse { get; set; }
    /// <summary>The map mode the map section cycles through (ShowMapFile, MenuButtonMapFile_Clicked).</summary>
    public MapMode MapModeStatus { get; set; }
    /// <summary>The file-system step the file-system section cycles through (ShowFileSystem, ShowFile_Clicked).</summary>
    public CspFileSystem FileSystemStatus { get; set; }
    #region CSP Configuration
    private BaseCSP4Config cSPConfig;
    /// <summary>
    /// The comparison is by reference unless the type defines its own operator. Assigning the same
    /// object again raises nothing.
    /// </summary>
    public BaseCSP4Config CSPConfig { get => cSPConfig; set { if (cSPConfig != value) { cSPConfig = value; OnPropertyChanged(nameof(CSPConfig)); } } }
    /// <summary>The driver's logging and key generation settings (CSPConfig; written at once, read again by CSPConfig.Refresh).</summary>
    public bool Logging { get => CSPConfig?.RegLogLevel == true; set => CSPConfig?.SetLogLevel(value); }
    public bool KeyGenExecute { get => CSPConfig?.KeyGen == true; set => CSPConfig?.SetGAKP(value); }
    #endregion
    #region View TSEC-FILE
    private BaseCSP4TSECFileView tSECFile;
    public BaseCSP4TSECFileView TSECFile { get => tSECFile; set { if (tSECFile != value) { tSECFile = value; OnPropertyChanged(nameof(TSECFile)); } } }
    #endregion
    #region View MAP-FILE
    private BaseCSP4MapFile mapFile;
    public BaseCSP4MapFile MapFile { get => mapFile; set { if (mapFile != value) { mapFile = value; OnPropertyChanged(nameof(MapFile)); } } }
    #endregion
    #region FileSystem
    private BaseCSP4FileSystem fileSystem;
    public BaseCSP4FileSystem FileSystem { get => fileSystem; set { if (fileSystem != value) { fileSystem = value; OnPropertyChanged(nameof(FileSystem)); } } }
    #endregion

    public void RefreshData()
    {
    }

    // INotifyPropertyChanged interface implementation
    public event PropertyChangedEventHandler PropertyChanged = null;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
