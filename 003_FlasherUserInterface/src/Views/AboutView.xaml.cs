/*
 * Window code that, after loading its XAML, shows the running assembly's version number in
 * VersionText.
 */
using System.Reflection;
using System.Windows;

namespace Flasher_UserInterface.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();

            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
