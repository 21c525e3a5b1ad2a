using System;
using System.IO;
using System.Windows;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for XamlEditor.xaml
    /// </summary>
    public partial class XamlEditor : Window
    {
        private string m_FilePath;

        /// <summary>
        /// Edits the text file in place; the file is written only by Save.
        /// </summary>
        public XamlEditor(string filePath)
        {
            InitializeComponent();
            Owner = mg.GetActiveWindow();
            m_FilePath = filePath;
            Title = filePath;
            SaveButton.Content = Properties.Resources.Save;
            CloseButton.Content = Properties.Resources.Close;
            EditBox.Text = File.ReadAllText(filePath);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            File.WriteAllText(m_FilePath, EditBox.Text);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
