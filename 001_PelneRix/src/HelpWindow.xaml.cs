/*
 * Shows help text in a window owned by the given or the active window; HelpText reads and writes
 * the text block itself, and the close button closes the window.
 */
using System;
using System.Windows;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public string HelpText
        {
            get { return HelpTextBlock.Text; }
            set { HelpTextBlock.Text = value; }
        }

        public HelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner ?? mg.GetActiveWindow();
            Title = Properties.Resources.Help;
            CloseButton.Content = Properties.Resources.Close;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
