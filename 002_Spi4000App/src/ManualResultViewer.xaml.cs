/*
 * A window owned by the main window. OnClose closes it with DialogResult true and OnCancel with
 * false, and the caller reads that result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for ManualResultViewer.xaml
    /// </summary>
    public partial class ManualResultViewer : Window
    {
        
        public ManualResultViewer()
        {
            InitializeComponent();
            // An owned window stays above its owner and is closed along with it.
            Owner = g.Main;
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog.
            DialogResult = true;
            Close();

        }

        public void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
    }
}
