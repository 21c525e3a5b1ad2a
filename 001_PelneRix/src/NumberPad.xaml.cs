using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for NumberPad.xaml
    /// </summary>
    public partial class NumberPad : Window
    {
        /// <summary>
        /// ResultValue is Discard when the pad was cancelled.
        /// </summary>
        public string Discard = "discard";
        public string ResultValue = "discard";
        public string Description = "";
        public string m_InitialValue = "";

        /// <summary>
        /// The entry box's Tag. "Units a/b/c" offers the units a, b and c: ResultValue is then
        /// the number alone and m_Units the chosen unit with its leading blank (e.g. " ms").
        /// </summary>
        public string m_TagOptions = "";
        public string m_Units = "";

        private bool m_bFirstKey = true;
        private const string c_UnitsOption = "Units ";

        public NumberPad() : this(null)
        {
        }

        public NumberPad(Window owner)
        {
            InitializeComponent();
            Owner = owner ?? mg.GetActiveWindow();
            EnterButton.Content = Properties.Resources.Enter;
            CancelButton.Content = Properties.Resources.Cancel;
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            foreach (string key in new string[] { "7", "8", "9", Properties.Resources.Back, "4", "5", "6", Properties.Resources.Clear, "1", "2", "3", "-", "0", sep })
            {
                Button b = new Button() { Content = key, MinWidth = 80, Height = 60, Margin = new Thickness(3), Focusable = false };
                b.Click += Key_Click;
                KeyGrid.Children.Add(b);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Description != "")
            {
                DescriptionText.Text = Description;
                DescriptionText.Visibility = Visibility.Visible;
            }
            Display.Text = m_InitialValue;
            if (m_TagOptions.StartsWith(c_UnitsOption))
            {
                // The number and its unit are edited apart, e.g. "500 ms" gives 500 and " ms".
                Display.Text = mg.StripToNum(m_InitialValue);
                string unit = mg.RemoveNumber(m_InitialValue).Trim();
                m_Units = unit == "" ? "" : " " + unit;
                foreach (string u in m_TagOptions.Substring(c_UnitsOption.Length).Split('/'))
                {
                    Button b = new Button() { Content = u, MinWidth = 80, Height = 60, Margin = new Thickness(3), Focusable = false };
                    b.Click += Unit_Click;
                    UnitPanel.Children.Add(b);
                }
                MarkUnit();
            }
            // Typing on a keyboard replaces the value too.
            Display.Focus();
            Display.SelectAll();
        }

        private void MarkUnit()
        {
            foreach (Button b in UnitPanel.Children)
                b.Background = " " + (string)b.Content == m_Units ? Brushes.LightGreen : Brushes.LightGray;
        }

        private void Unit_Click(object sender, RoutedEventArgs e)
        {
            m_Units = " " + (string)((Button)sender).Content;
            MarkUnit();
        }

        /// <summary>
        /// The first digit typed replaces the initial value; later ones are appended.
        /// </summary>
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            if (key == Properties.Resources.Clear)
                Display.Text = "";
            else if (key == Properties.Resources.Back)
            {
                if (Display.Text.Length > 0)
                    Display.Text = Display.Text.Substring(0, Display.Text.Length - 1);
            }
            else if (m_bFirstKey)
                Display.Text = key;
            else
                Display.Text += key;
            m_bFirstKey = false;
        }

        /// <summary>
        /// ResultValue as a number, its other characters stripped ("5.00 %" gives 5).
        /// </summary>
        public double GetResultAsDouble()
        {
            return mg.DoubleTryParseStrip(ResultValue);
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = Display.Text;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = Discard;
            Close();
        }
    }
}
