using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for EntryBoxAndListOptions.xaml
    /// </summary>
    public partial class EntryBoxAndListOptions : Window
    {
        /// <summary>
        /// Set when closed with OK: the text typed and the list items picked (in list order).
        /// </summary>
        public bool OkClicked = false;
        public string TheTextBoxResult = "";
        public List<string> selectedItems = new List<string>();

        private bool m_bTouch;

        /// <summary>
        /// With touch, a press on the box opens the on-screen keyboard. The list, when shown,
        /// allows several items to be picked.
        /// </summary>
        public EntryBoxAndListOptions(bool touch, string message, string initialText, bool showList, List<string> listItems, Window owner = null)
        {
            InitializeComponent();
            Owner = owner ?? mg.GetActiveWindow();
            m_bTouch = touch;
            MessageText.Text = message;
            EntryBox.Text = initialText;
            OkButton.Content = Properties.Resources.Ok;
            CancelButton.Content = Properties.Resources.Cancel;
            if (showList)
            {
                OptionList.ItemsSource = listItems;
                OptionList.Visibility = Visibility.Visible;
            }
            EntryBox.Focus();
        }

        private void EntryBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_bTouch)
            {
                OnScreenKeyBoard.Edit(EntryBox);
                e.Handled = true;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OkClicked = true;
            TheTextBoxResult = EntryBox.Text;
            if (OptionList.ItemsSource != null)
                selectedItems = OptionList.Items.Cast<string>().Where(s => OptionList.SelectedItems.Contains(s)).ToList();
            DialogResult = true;
        }
    }
}
