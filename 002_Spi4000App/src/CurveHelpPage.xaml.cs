/*
 * Shows a help window that displays a support email address and copies that address to the
 * clipboard when its button is clicked.
 */
using System.Windows;

namespace Spi4000App
{
    public partial class CurveHelpPage : Window
    {
        private readonly string emailAddress = "breakercurvesupport@support.example";
        public CurveHelpPage()
        {
            // Owner is set before InitializeComponent, which ties this window to the application's
            // main window.
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            TopText.Text = "Dalleno is committed to developing a full library of breaker curves.  If you find issues with any curve in the software or want us to prioritize building a curve that does not exist, then please send an email to: " + emailAddress;
            CopyButton.Content = "Copy " + emailAddress + " to clipboard.";
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(emailAddress);
        }
    }
}
