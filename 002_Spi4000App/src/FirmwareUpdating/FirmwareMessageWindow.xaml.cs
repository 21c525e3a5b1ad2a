/*
 * Shows a modal choice between a firmware update, an optional software update and declining. The
 * caller reads the choice from ChosenUpdate after ShowDialog returns.
 */
namespace Spi4000App.FirmwareUpdating
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for FirmwareMessageWindow.xaml
    /// </summary>
    public partial class FirmwareMessageWindow : Window
    {

        /// <summary>
        /// -1 means no update was chosen, from the Close button or closing the window; 1 means
        /// firmware and 2 means software.
        /// </summary>
        public int ChosenUpdate = -1;
        
        public FirmwareMessageWindow(string message, string firmwareMessage, string softWareMessage, Window window = null)
        {
            // Owner is set before InitializeComponent so the dialog opens over the active window.
            Owner = PelneRix.mg.GetActiveWindow();
            
            InitializeComponent();
            MessageLable.Content = message;
            FirmwareUpdateButton.Content = firmwareMessage;
            // When App.ThisIsDallenoHardware is set, the Close button is hidden, so declining means
            // closing the window itself.
            CloseButton.Visibility = App.ThisIsDallenoHardware ? Visibility.Collapsed : Visibility.Visible;
            
            // A null or empty software message hides that button, leaving only the firmware choice
            // and declining.
            if (string.IsNullOrEmpty(softWareMessage))
            {
                SoftwareUpdateButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                SoftwareUpdateButton.Content = softWareMessage;
            }
        }

        private void FirmwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            ChosenUpdate = 1;
            Close();
        }

        private void SoftwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            ChosenUpdate = 2;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
