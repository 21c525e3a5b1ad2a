/*
 * Run bar buttons: Abort calls g.spiInterface.Abort then g.Main.Refresh.
 */
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for RunbarControl.xaml
    /// </summary>
    public partial class RunBarControl : UserControl
    {
        public RunBarControl()
        {
            InitializeComponent();
        }

        private void OnAbort(object sender, RoutedEventArgs e)
        {
            g.spiInterface.Abort();
            g.Main.Refresh();
        }

        private void OnSimBreaker(object sender, RoutedEventArgs e)
        {
            Logger.Log("Sim breaker pressed");
            // SaveResults counts this flag as a breaker trip and keeps the reading.
            g.spiInterface.bSimBreakerTrip = true;
        }
    }
}
