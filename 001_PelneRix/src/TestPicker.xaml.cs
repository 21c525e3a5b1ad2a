/*
 * Shows one button per option. Clicking a button highlights it and records its index; Enter or
 * Cancel closes the window, and the caller then reads SelectedIndex and Canceled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for TestPicker.xaml
    /// </summary>
    public partial class TestPicker : Window
    {
        public bool Canceled;
        public int SelectedIndex;

        public TestPicker(List<String> options)
        {
            InitializeComponent();
            this.Owner = mg.GetActiveWindow();
            for (int ndx = 0; ndx < options.Count; ndx++)
            {
                Button b = new Button() { Content = options[ndx] };
                // The index lives in Uid so the one shared handler can recover it.
                b.Uid = string.Format("{0}", ndx);
                b.Click += ButtonSelected;
                OptionPicker.Children.Add(b);
            }
        }

        private void ButtonSelected(object sender, RoutedEventArgs e)
        {
            foreach (var widget in OptionPicker.Children)
            {
                if (widget is Button)
                    (widget as Button)!.Background = Brushes.LightGray;
            }
            
            // Canceled becomes true here only if Uid fails to parse. Pressing Enter before any
            // click leaves Canceled false and SelectedIndex 0.
            Canceled = !int.TryParse((sender as Button)!.Uid, out SelectedIndex);
            (sender as Button)!.Background = Brushes.LightGreen;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Canceled = true;
            this.Close();
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
