using PelneRix;
using System.Windows;

namespace Spi4000App
{
	/// <summary>
	/// Interaction logic for PulsePercentOutPopup.xaml
	/// </summary>
	public partial class PulsePercentOutPopup : Window
	{

		/// <summary>
		/// Opens over the main window; the active element must be a valid index into TimingPuTests
		/// before this dialog is created.
		/// </summary>
		public PulsePercentOutPopup()
		{
			Owner = g.Main;
			InitializeComponent();
			DataContext = (g.Data.TimingPuTests[(int)g.ActiveElement]).controlParms;
		}

		private void OnHelp(object sender, RoutedEventArgs e)
		{
			HelpWindow win = new HelpWindow(null);
			win.HelpText = Properties.Resources.ContPlayHelp;
			win.ShowDialog();
		}

		// Clicking anywhere in the window should steal focus from our text boxes...
		protected void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
		{
			Dummy.Focus();
		}

		// Cancel button was pressed...
		private void OnCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		// Play pressed...
		private void OnPlay(object sender, RoutedEventArgs e)
		{
			// Moving focus off the entry boxes first lets a binding with the default LostFocus
			// trigger commit its text before the dialog closes.
			Dummy.Focus();
			g.Main.ClearFocus();

			this.DialogResult = true;
			this.Close();
		}
	}
}
