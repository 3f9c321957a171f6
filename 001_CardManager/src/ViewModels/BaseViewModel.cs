using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>Base of the other version's view models: change notification and the page that shows the model.</summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public Page Page { get; private set; }

        public void SetPage(Page page) => Page = page;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
