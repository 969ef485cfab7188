/*
 * Code-behind for the main flasher window. It binds a new FlasherViewModel as DataContext and lets
 * the window be dragged with the left mouse button. A left click on a button highlights About and
 * opens that button's context menu. Right-button releases on buttons and menus are marked handled,
 * and on deactivation the window stays topmost only while an AboutView is open.
 */
using Flasher_UserInterface.Helper;
using Flasher_UserInterface.Models;
using Flasher_UserInterface.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flasher_UserInterface.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class FlasherMainView : Window
    {
        FlasherViewModel flasherViewModel = new FlasherViewModel();
        public FlasherMainView()
        {
            InitializeComponent();

            this.DataContext = flasherViewModel;

            this.MouseDown += Window_MouseDown;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Button_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps a right-button release from reaching the button's
            // context menu.
            e.Handled = true;
        }

        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            flasherViewModel.highLightButton("About");
            Button btn = sender as Button;
            if (btn != null)
            {
                // A ContextMenu is not part of the button's visual tree, so the DataContext is
                // copied so that menu bindings resolve against the same view model.
                btn.ContextMenu.DataContext = btn.DataContext;
                btn.ContextMenu.IsOpen = true;
            }
        }

        private void ContextMenu_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            var window = Application.Current.Windows.OfType<AboutView>().FirstOrDefault();
            var owner = (Window)sender;
            // Staying topmost while the About window exists keeps the main window in front after
            // focus moves to it.
            owner.Topmost = (window != null);
        }
    }
}
