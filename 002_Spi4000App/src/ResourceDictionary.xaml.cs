using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelneRix;

namespace Spi4000App
{
	public partial class ResourceDictionaryCodeBehind : ResourceDictionary
	{

		// The concept for this class is that the Style Resource dictionary can reference the codebehind 
		public ResourceDictionaryCodeBehind()
		{
			InitializeComponent();
		}


		// This method is attached to the entry textbox styles in the XAML through a PreviewMouseDown EventSetter,
		// so that any textbox that uses this style (instead of the normal textbox style) will now bring up the keypad. 
		// the keypad scope extends to the method that uses it...
		public void EntryBoxMouseDown(object sender, RoutedEventArgs e)
		{
			TextBox destinationRef = (TextBox)sender;
			// Read-only boxes never get a keypad.
			if (destinationRef.IsReadOnly)
				return;
			NumberPad aNumpad = new NumberPad(null);
			// The box's Tag carries the keypad options; no Tag means no options.
			aNumpad.m_TagOptions = destinationRef.Tag == null ? "" : destinationRef.Tag.ToString();
			// Background priority lets the mouse-down finish routing before the modal keypad
			// blocks the dispatcher.
			g.Main.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
			{
				TextBox sendingnItem = (TextBox)sender;
				// Read when the keypad opens, so it starts from the box's current text.
				aNumpad.m_InitialValue = sendingnItem.Text.ToString();
				aNumpad.ShowDialog();


				// "discard" means the keypad was cancelled; the box keeps its text.
				if (sender is TextBox && aNumpad.ResultValue != "discard")
				{
					double dResult = aNumpad.GetResultAsDouble();
					// A box with no keypad options (no Tag or an empty one) takes the bare number.
					if (sendingnItem.Tag == null || sendingnItem.Tag.ToString() == "")
					{
						sendingnItem.Text = mg.StripToNum(aNumpad.ResultValue);
					}
					else
					{
						sendingnItem.Text = aNumpad.ResultValue + aNumpad.m_Units;
					}
					// Dropping focus here and below commits a LostFocus binding on the box.
					FocusManager.SetFocusedElement(FocusManager.GetFocusScope(sendingnItem), null);
				}


				Keyboard.ClearFocus();
			}));
		}

		public void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
		{
			mg.AlphaEntryBoxMouseDown(sender, e);
		}

	}

}
