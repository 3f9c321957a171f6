using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

using CardManager.Classes;
using CardManager.Resources.Localization;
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
        public string Id { set => _id = value; }
        private string _name;
        public string Name { set => _name = value; }
    }
    private List<SubmenuItem> submenu;
    public List<SubmenuItem> Submenu { set { if (submenu != value) { submenu = value; OnPropertyChanged("Submenu"); } } }
    private SubmenuItem selectedSubmenu;
    public SubmenuItem SelectedSubmenu { set { if (selectedSubmenu != value) { selectedSubmenu = value; OnPropertyChanged(nameof(SelectedSubmenu)); } } }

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
        public int Index { set => _index = value; }
        private string? _name;
        public string? Name { set => _name = value; }
        private string? _secretId;
        public string? SecretId { set => _secretId = value; }
        private string? _application;
        public string? Application { set => _application = value; }
        private byte? _pinId;
        public byte? PinId { set => _pinId = value; }
        private string? _algoId;
        public string? AlgoId { set => _algoId = value; }
        private string? _keyType;
        public string? KeyType { set => _keyType = value; }
        private int? _size;
        public int? Size { set => _size = value; }
        private string? _certFile;
        public string? CertFile { set => _certFile = value; }
        private string? _associatedKeyContainer;
        public string? AssociatedKeyContainer { set => _associatedKeyContainer = value; }
        private byte? _flags;
        public byte? Flags { set => _flags = value; }
        private bool _showButtons;
        public bool ShowButtons { set => _showButtons = value; }
        private bool _showSelectAssociatedKey;
        public bool ShowSelectAssociatedKey { set => _showSelectAssociatedKey = value; }
        private List<KeyValuePair<string, byte>> _associatedKeyList;
        public List<KeyValuePair<string, byte>> AssociatedKeyList { set => _associatedKeyList = value; }
        private Color? _rowColor;
        public Color RowColor { set => _rowColor = value; }

        // INotifyPropertyChanged interface implementation
        public event PropertyChangedEventHandler PropertyChanged = null;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private byte pinID;
    public byte PinID { set => pinID = value; }
    /// <summary>
    /// Auto-property with no notification, so changing it does not update bound views.
    /// </summary>
    public libSmartCard.Utility.MiniDriverContainerInfo[] MyContainer { set; get; }
    #region CSP Configuration
    private BaseCSP4Config cSPConfig;
    /// <summary>
    /// The comparison is by reference unless the type defines its own operator. Assigning the same
    /// object again raises nothing.
    /// </summary>
    public BaseCSP4Config CSPConfig { set { if (cSPConfig != value) { cSPConfig = value; OnPropertyChanged(nameof(CSPConfig)); } } }
    #endregion
    #region View TSEC-FILE
    private BaseCSP4TSECFileView tSECFile;
    public BaseCSP4TSECFileView TSECFile { set { if (tSECFile != value) { tSECFile = value; OnPropertyChanged(nameof(TSECFile)); } } }
    #endregion
    #region View MAP-FILE
    private BaseCSP4MapFile mapFile;
    public BaseCSP4MapFile MapFile { set { if (mapFile != value) { mapFile = value; OnPropertyChanged(nameof(MapFile)); } } }
    #endregion
    #region FileSystem
    private BaseCSP4FileSystem fileSystem;
    public BaseCSP4FileSystem FileSystem { set { if (fileSystem != value) { fileSystem = value; OnPropertyChanged(nameof(FileSystem)); } } }
    #endregion

    public void RefreshData()
    {
    }

    // INotifyPropertyChanged interface implementation
    public event PropertyChangedEventHandler PropertyChanged = null;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
