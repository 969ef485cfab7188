/*
 * Backs the About window. Its CloseWindow command clears IsAboutView on this view model's own
 * FlasherModel and closes each open window whose DataContext is this instance.
 */
using Flasher_UserInterface.Helper;
using Flasher_UserInterface.Models;
using Flasher_UserInterface.Views;
using System.Windows;

namespace Flasher_UserInterface.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        private AboutView aboutView;
        public RelayCommand CloseWindow { get; set; }
        FlasherModel flasherModel = new FlasherModel();
        public AboutViewModel()
        {

            CloseWindow = new RelayCommand(Shutdown);
        }

        private void Shutdown(object obj)
        {
            flasherModel.IsAboutView = false;
            foreach (Window window in Application.Current.Windows)
            {
                // Matching on DataContext lets the command close its own window without holding a
                // reference to it.
                if (window.DataContext == this)
                {
                    window.Close();
                }
            }
        }
    }
}
