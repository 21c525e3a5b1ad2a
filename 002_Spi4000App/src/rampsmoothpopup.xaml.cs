using PelneRix;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
	/// <summary>
	/// Interaction logic for RampSmoothPopup.xaml
	/// </summary>
	public partial class RampSmoothPopup : Window
	{


		public RampSmoothPopup()
		{
			Owner = g.Main;
			InitializeComponent();

			// The active element must index TimingPuTests; this dialog binds to the same
			// controlParms as the ramp dialog.
			DataContext = (g.Data.TimingPuTests[(int)g.ActiveElement]).controlParms;	// this sets our binding to report data fields
		}

		protected void OnToggleAdvanced(object sender, RoutedEventArgs e)
		{
			g.Data.TimingPuTests[(int)g.ActiveElement].controlParms.ToggleAdvanced();
			// Setting DataContext to the object it already holds is not a change, so it is nulled
			// first to force the advanced fields to rebind.
			DataContext = null;
			DataContext = (g.Data.TimingPuTests[(int)g.ActiveElement]).controlParms;
		}


		private void OnHelp(object sender, RoutedEventArgs e)
		{
			HelpWindow win = new HelpWindow(null);
			win.HelpText = Properties.Resources.PulseRampHelp;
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
			DialogResult = false;
			Close();
		}

		// Ramp and Play pressed...
		private void OnPlay(object sender, RoutedEventArgs e)
		{
			// Steals focus so a text box updated on LostFocus pushes its value before DialogResult
			// is set.
			Dummy.Focus();
			g.Main.ClearFocus();

			DialogResult = true;
			Close();
		}

	}
}
