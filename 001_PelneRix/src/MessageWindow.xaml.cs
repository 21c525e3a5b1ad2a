using System;
using System.Globalization;
using System.Windows;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// True when the window was closed with OK (or Yes); Enter presses OK.
        /// </summary>
        public bool IsOk;

        /// <summary>
        /// Shows the message modally with one OK button; the constructor returns once it is closed.
        /// </summary>
        public MessageWindow(string message, string fontSize)
            : this(message, fontSize, Properties.Resources.Ok, null)
        {
        }

        /// <summary>
        /// The yes-no form: Yes sets IsOk, No or closing leaves it false.
        /// </summary>
        public MessageWindow(string message, string fontSize, bool yesNo)
            : this(message, fontSize, yesNo ? Properties.Resources.Yes : Properties.Resources.Ok, yesNo ? Properties.Resources.No : null)
        {
        }

        /// <summary>
        /// A null cancelText hides the second button.
        /// </summary>
        protected MessageWindow(string message, string fontSize, string okText, string cancelText)
        {
            InitializeComponent();
            Title = Properties.Resources.Message;
            Owner = mg.GetActiveWindow();
            FontSize = double.Parse(fontSize, CultureInfo.InvariantCulture);
            MessageText.Text = message;
            OkButton.Content = okText;
            if (cancelText == null)
                CancelButton.Visibility = Visibility.Collapsed;
            else
                CancelButton.Content = cancelText;
            ShowDialog();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IsOk = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsOk = false;
            Close();
        }
    }

    /// <summary>
    /// The OK/Cancel form of MessageWindow; IsOk is true only on OK.
    /// </summary>
    public class OkCancelWindow : MessageWindow
    {
        public OkCancelWindow(string message, string fontSize)
            : base(message, fontSize, Properties.Resources.Ok, Properties.Resources.Cancel)
        {
        }
    }
}
