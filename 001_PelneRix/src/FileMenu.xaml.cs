/*
 * Shows the file options as a column of buttons in a dialogue and reports the one clicked: each
 * button carries its option in Tag, and a click stores it in RetVal and sets DialogResult, which
 * closes the window so ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for FileMenu.xaml
    /// </summary>
    public partial class FileMenu : Window
    {
        /// <summary>
        /// The order here must match the labels array in the constructor, since a button's option
        /// is its index cast to this enum.
        /// </summary>
        public enum FM_OPTIONS
        {
            FM_OPEN_PREV_FILE,
            FM_OPEN_FILE,
            FM_SAVE,
            FM_PRINT,
            FM_NEW,
            FM_SAVELOG,
            FM_GRAPH_VIEWER
        }

        /// <summary>
        /// The option picked; ShowDialog returns true once one is picked.
        /// </summary>
        public FM_OPTIONS RetVal;

        /// <summary>
        /// One button per option, in the enum's order, each buttonHeight by buttonWidth.
        /// </summary>
        public FileMenu(Window owner, int buttonHeight, int buttonWidth, bool topmost)
        {
            InitializeComponent();
            Owner = owner ?? mg.GetActiveWindow();
            Topmost = topmost;
            Title = Properties.Resources.File;
            string[] labels =
            {
                Properties.Resources.FileMenu_SaveToPrevFile,
                Properties.Resources.FileMenu_OpenFile,
                Properties.Resources.FileMenu_Save,
                Properties.Resources.FileMenu_Print,
                Properties.Resources.FileMenu_New,
                Properties.Resources.FileMenu_SaveLog,
                Properties.Resources.FileMenu_FileExplorer
            };
            for (int ndx = 0; ndx < labels.Length; ndx++)
            {
                // Example: the fifth button (ndx 4) gets Tag FM_NEW; MinWidth rather than Width
                // lets a long label make its button wider than buttonWidth.
                Button b = new Button() { Content = labels[ndx], Tag = (FM_OPTIONS)ndx, Height = buttonHeight, MinWidth = buttonWidth, Margin = new Thickness(2) };
                b.Click += Option_Click;
                OptionPanel.Children.Add(b);
            }
        }

        private void Option_Click(object sender, RoutedEventArgs e)
        {
            RetVal = (FM_OPTIONS)((Button)sender).Tag;
            DialogResult = true;
        }
    }
}
