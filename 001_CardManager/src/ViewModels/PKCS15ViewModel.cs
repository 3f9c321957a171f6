using libSmartCard;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model of the PKCS#15 page: the card's PKCS#15 application, its objects as read from the card (null until a
    /// section has read them) and the token info the page shows through bindings.
    /// </summary>
    public class PKCS15ViewModel : INotifyPropertyChanged
    {
        public Applications App { get; set; }
        /// <summary>The application's AID; null when the card has none (the page offers to create it).</summary>
        public string Id { get; set; }
        public ICollection<PKCS15Object> Keys { get; set; }
        public ICollection<PKCS15Object> Certs { get; set; }
        public List<PKCS15Object> Pins { get; set; }
        public string TokenId { get; set; }

        private string label, manufacturer, flags, serialNumber;
        public string Label { get => label; set => Set(ref label, value); }
        public string Manufacturer { get => manufacturer; set => Set(ref manufacturer, value); }
        public string Flags { get => flags; set => Set(ref flags, value); }
        public string SerialNumber { get => serialNumber; set => Set(ref serialNumber, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
