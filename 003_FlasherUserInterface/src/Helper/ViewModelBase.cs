using System.ComponentModel;

namespace Flasher_UserInterface.Helper
{
    /// <summary>
    /// Base of the view models and models: notifies the view of property changes.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method -> Notify the view that a property changed.
        /// </summary>
        /// <param name="propertyName"> Send the property name as string </param>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
