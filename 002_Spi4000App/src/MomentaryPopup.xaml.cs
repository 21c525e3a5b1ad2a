/*
 * A dialog owned by g.Main that edits the controlParms of the TimingPuTests entry picked by
 * g.ActiveElement. Play closes it with a true result and Cancel with false.
 */
using PelneRix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Spi4000App {
    public partial class MomentaryPopup : Window {
        public bool IsAdvancedReadOnly { get; set; } = true;
        public MomentaryPopup () {
            // Owner is set before the window is built or shown.
            Owner = g.Main;

            InitializeComponent ();
            this.DataContext = g.Data.TimingPuTests[(int)g.ActiveElement].controlParms;
        }

        /// <summary>
        /// Light gray while the advanced settings are read-only, which is the default, and white
        /// once IsAdvancedReadOnly is false.
        /// </summary>
        public Brush AdvancedColor {
            get {
                if (IsAdvancedReadOnly)
                    return Brushes.LightGray;
                return Brushes.White;
            }
        }
        private void OnHelp (object sender, RoutedEventArgs e) {
            var helpWindow = new HelpWindow (null) {
                HelpText = Properties.Resources.MomentaryPlayHelp
            };
            helpWindow.ShowDialog ();
        }
        private void OnCancel (object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close ();
        }
        /// <summary>
        /// Clicking the window background moves focus to Dummy, which takes it away from whichever
        /// field had it.
        /// </summary>
        protected void OnMouseLeftButtonDown (object sender, RoutedEventArgs e) {
            Dummy.Focus ();
        }
        protected void OnToggleAdvanced (object sender, RoutedEventArgs e) {
            // The toggle changes controlParms itself. Setting DataContext to null and back makes
            // every binding read the changed values again.
            g.Data.TimingPuTests[(int)g.ActiveElement].controlParms.ToggleAdvanced ();
            this.DataContext = null;
            this.DataContext = g.Data.TimingPuTests[(int)g.ActiveElement].controlParms;
        }
        private void OnPlay (object sender, RoutedEventArgs e) {
            // Since these types of windows stay open while other screens take over the foreground,
            // clear the focus so the keyboard shortcuts are recognized
            Dummy.Focus ();
            g.Main.ClearFocus ();
            // DialogResult is set before Close, so ShowDialog returns true for Play.
            DialogResult = true;
            Close ();
        }
    }
}
