using PelneRix;
using System.Windows;

namespace Spi4000App
{
	/// <summary>
	/// Interaction logic for RampPopup.xaml
	/// </summary>
	public partial class RampPopup : Window
	{

		public RampPopup()
		{
			Owner = g.Main;
			InitializeComponent();

			// (int)g.ActiveElement must be a valid index into TimingPuTests when the dialog opens.
			DataContext = (g.Data.TimingPuTests[(int)g.ActiveElement]).controlParms;	// this sets our binding to report data fields
		}

		protected void OnToggleAdvanced(object sender, RoutedEventArgs e)
		{
			g.Data.TimingPuTests[(int)g.ActiveElement].controlParms.ToggleAdvanced();
			// Reassigning the same object alone would not raise a change, so clearing it first
			// makes every binding re-read the toggled parameters.
			DataContext = null;
			DataContext = (g.Data.TimingPuTests[(int)g.ActiveElement]).controlParms; ;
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
			// Focus leaves the entry boxes first so text still being edited is committed to
			// controlParms before the caller reads the result.
			Dummy.Focus();
			g.Main.ClearFocus();

			DialogResult = true;
			Close();
		}

	}
}
