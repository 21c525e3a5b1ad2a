using System.Windows;
using PelneRix.CustomMessageDialog.ButtonClickStates;


namespace PelneRix.CustomMessageDialog
{
    /// <summary>
    /// Interaction logic for YesAnNoDialogue.xaml
    /// </summary>
    public partial class YesAnNoDialogue : Window
    {
        private ButtonClickState m_State = ButtonClickState.None;

        /// <summary>
        /// True only when the yes button closed the dialogue.
        /// </summary>
        public bool IsYes { get { return m_State == ButtonClickState.Yes; } }

        /// <summary>
        /// With singleButton only the yes button shows (a plain notice). The dialogue can be shown
        /// modal (ShowDialog) or modeless (Show, then Close from code).
        /// </summary>
        public YesAnNoDialogue(Window owner, string message, string yesText, string noText, bool singleButton, bool topmost)
        {
            InitializeComponent();
            Owner = owner;
            Topmost = topmost;
            MessageText.Text = message;
            YesButton.Content = yesText;
            NoButton.Content = noText;
            if (singleButton)
                NoButton.Visibility = Visibility.Collapsed;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            m_State = ButtonClickState.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            m_State = ButtonClickState.No;
            Close();
        }
    }
}
