using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace PelneRix
{
    /// <summary>
    /// One choice of a Picker: the text shown and the value RetVal returns for it.
    /// </summary>
    public class PickerItem
    {
        public string m_Text { get; set; }
        public object m_Value;

        public PickerItem(string text, object value)
        {
            m_Text = text;
            m_Value = value;
        }
    }

    /// <summary>
    /// Interaction logic for Picker.xaml
    /// </summary>
    public partial class Picker : Window
    {
        /// <summary>
        /// The choices, one button each. Items from the list constructor carry their index as
        /// value, items from AddStr their text.
        /// </summary>
        public List<PickerItem> Items = new List<PickerItem>();

        /// <summary>
        /// The picked item's value (or the entry box text) and its text; set when ShowDialog
        /// returns true.
        /// </summary>
        public object RetVal;
        public string RetValStr = "";

        public string Prompt { get; set; } = "";
        public string PickerFontSize { get; set; } = "25";
        public Brush PickerForeground { get; set; } = Brushes.Black;
        public string PickerButtonHeight { get; set; } = "50";

        /// <summary>
        /// Shows a box for typing a value not in the list, started with m_InitialEnterBoxValue.
        /// </summary>
        public bool EnterBoxVisible = false;
        public string m_InitialEnterBoxValue = "";

        private double m_ButtonWidth;

        public Picker() : this(300)
        {
        }

        /// <summary>
        /// width is the width of each choice button.
        /// </summary>
        public Picker(double width)
        {
            InitializeComponent();
            Owner = mg.GetActiveWindow();
            m_ButtonWidth = width;
            EnterButton.Content = Properties.Resources.Enter;
            CancelButton.Content = Properties.Resources.Cancel;
            MaxHeight = SystemParameters.WorkArea.Height;
        }

        public Picker(List<string> items, double width) : this(width)
        {
            for (int ndx = 0; ndx < items.Count; ndx++)
                Items.Add(new PickerItem(items[ndx], ndx));
        }

        public void AddStr(List<string> items)
        {
            foreach (string s in items)
                Items.Add(new PickerItem(s, s));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double fontSize = double.Parse(PickerFontSize, System.Globalization.CultureInfo.InvariantCulture);
            double height = double.Parse(PickerButtonHeight, System.Globalization.CultureInfo.InvariantCulture);
            FontSize = fontSize;
            CancelButton.Height = height;
            if (!String.IsNullOrEmpty(Prompt))
            {
                PromptText.Text = Prompt;
                PromptText.Visibility = Visibility.Visible;
            }
            if (EnterBoxVisible)
            {
                EnterBox.Text = m_InitialEnterBoxValue;
                EnterButton.IsDefault = true;
                EnterPanel.Visibility = Visibility.Visible;
            }
            foreach (PickerItem item in Items)
            {
                Button b = new Button()
                {
                    Content = item.m_Text,
                    Tag = item,
                    MinWidth = m_ButtonWidth,
                    Height = height,
                    Foreground = PickerForeground,
                    Margin = new Thickness(2)
                };
                b.Click += Item_Click;
                ItemPanel.Children.Add(b);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            PickerItem item = (PickerItem)((Button)sender).Tag;
            RetVal = item.m_Value;
            RetValStr = item.m_Text;
            DialogResult = true;
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            RetVal = EnterBox.Text;
            RetValStr = EnterBox.Text;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
