/*
 * Shows the timing test's control parameters for the active element as a modal dialog owned by the
 * main window, and reports the choice through DialogResult. Play returns true and Cancel returns
 * false. In both cases the window closes. Focus is moved to Dummy before Play closes, so the field
 * being edited commits its value first.
 */
using PelneRix;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
    public partial class ContinuousPlayPopup : Window
    {
        public ContinuousPlayPopup()
        {
            Owner = g.Main;
            InitializeComponent();
            this.DataContext = g.Data.TimingPuTests[(int)g.ActiveElement].controlParms;
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            HelpWindow Hw = new HelpWindow(null) { HelpText = Spi4000App.Properties.Resources.ContPlayHelp };
            Hw.ShowDialog();
        }

        protected void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Dummy.Focus();      // clear focuse from textbox to ensure any changes get filled in
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        protected void OnToggleAdvanced(object sender, RoutedEventArgs e)
        {
            g.Data.TimingPuTests[(int)g.ActiveElement].controlParms.ToggleAdvanced();
            // ToggleAdvanced changes the same controlParms object in place. Setting DataContext to
            // null and then back makes every binding read it again, so the view shows the new
            // advanced state.
            this.DataContext = null;
            this.DataContext = g.Data.TimingPuTests[(int)g.ActiveElement].controlParms;
        }

        private void OnPlay(object sender, RoutedEventArgs e)
        {
            Dummy.Focus();          // Clear the last selected field
            g.Main.ClearFocus();    // just incase field has drop-down highlight, and Enter was pressed
            DialogResult = true;
            Close();
        }
    }
}
