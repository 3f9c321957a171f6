using CommunityToolkit.Maui.Core.Extensions;
using CardManager.Classes;
using CardManager.Translate;
using CardManager.ViewModels;
using CardManager.Controls;
using CardManager.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CardManager.ViewModels
{
    /// <summary>
    /// View model for the file view popup. It holds the notification to display.
    /// </summary>
    public class FileViewPopupViewModel : INotifyPropertyChanged
    {
        //GLOBAL
        public Classes.Global GlobalIni;
        
        private Classes.Notification notification;
        /// <summary>
        /// Raises a change only when a new Notification is assigned. Changes inside the assigned
        /// object are not reported from here.
        /// </summary>
        public Classes.Notification Notification
        {
            set { notification = value; OnPropertyChanged(); }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name comes from CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
