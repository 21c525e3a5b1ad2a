/*
 * Asks for one line of text in a dialogue: the constructor fills the prompt, starting text and
 * localized button captions, and OK sets DialogResult so ShowDialog returns true and the caller
 * reads EnterText.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for EnterWindow.xaml
    /// </summary>
    public partial class EnterWindow : Window
    {
        /// <summary>
        /// The text in the box; ShowDialog returns true on OK.
        /// </summary>
        public string EnterText { get { return enterBox.Text; } }

        public EnterWindow(string prompt, string initial, string fontSize)
        {
            InitializeComponent();
            Owner = mg.GetActiveWindow();
            // The size is parsed with the invariant culture, so "14.5" means fourteen and a half
            // on any locale; a string that is not a number throws here.
            FontSize = double.Parse(fontSize, CultureInfo.InvariantCulture);
            PromptText.Text = prompt;
            enterBox.Text = initial;
            OkButton.Content = Properties.Resources.Ok;
            CancelButton.Content = Properties.Resources.Cancel;
            enterBox.Focus();
        }

        private void enterBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
