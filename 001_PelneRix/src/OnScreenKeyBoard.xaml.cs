using System;
using System.Windows;
using System.Windows.Controls;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for OnScreenKeyBoard.xaml
    /// </summary>
    public partial class OnScreenKeyBoard : Window
    {
        /// <summary>
        /// The edited text on Enter; null when cancelled.
        /// </summary>
        public string ResultValue = null;

        private bool m_bShift = false;

        public OnScreenKeyBoard(string initial)
        {
            InitializeComponent();
            Owner = mg.GetActiveWindow();
            EntryBox.Text = initial;
            ShiftButton.Content = Properties.Resources.Shift;
            SpaceButton.Content = Properties.Resources.Space;
            BackButton.Content = Properties.Resources.Back;
            ClearButton.Content = Properties.Resources.Clear;
            EnterButton.Content = Properties.Resources.Enter;
            CancelButton.Content = Properties.Resources.Cancel;
            foreach (string row in new string[] { "1234567890-", "qwertyuiop/", "asdfghjkl:_", "zxcvbnm,.#" })
            {
                StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                foreach (char c in row)
                {
                    Button b = new Button() { Content = c.ToString(), Width = 56, Height = 56, Margin = new Thickness(2), Focusable = false };
                    b.Click += Key_Click;
                    panel.Children.Add(b);
                }
                KeyRows.Children.Add(panel);
            }
            EntryBox.Focus();
            EntryBox.CaretIndex = EntryBox.Text.Length;
        }

        /// <summary>
        /// Opens the keyboard on the box's text and writes the result back, committing a two-way
        /// binding on Text at once. The box never took focus, so the entry then ends as a typed
        /// one does: the box's LostFocus is raised for the handlers that store it. The text is
        /// set as a current value, so a one-way binding on Text stays. Returns false when
        /// cancelled.
        /// </summary>
        internal static bool Edit(TextBox box)
        {
            OnScreenKeyBoard kb = new OnScreenKeyBoard(box.Text);
            kb.ShowDialog();
            if (kb.ResultValue == null)
                return false;
            box.SetCurrentValue(TextBox.TextProperty, kb.ResultValue);
            box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            box.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, box));
            return true;
        }

        private void Insert(string s)
        {
            int caret = EntryBox.CaretIndex;
            EntryBox.Text = EntryBox.Text.Insert(caret, s);
            EntryBox.CaretIndex = caret + s.Length;
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            Insert(key);
        }

        /// <summary>
        /// Shift switches the letter keys between lower and upper case until pressed again.
        /// </summary>
        private void Shift_Click(object sender, RoutedEventArgs e)
        {
            m_bShift = !m_bShift;
            foreach (StackPanel panel in KeyRows.Children)
                foreach (Button b in panel.Children)
                    b.Content = m_bShift ? ((string)b.Content).ToUpper() : ((string)b.Content).ToLower();
        }

        private void Space_Click(object sender, RoutedEventArgs e)
        {
            Insert(" ");
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            int caret = EntryBox.CaretIndex;
            if (caret > 0)
            {
                EntryBox.Text = EntryBox.Text.Remove(caret - 1, 1);
                EntryBox.CaretIndex = caret - 1;
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            EntryBox.Text = "";
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            ResultValue = EntryBox.Text;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
