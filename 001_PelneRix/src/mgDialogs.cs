using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PelneRix
{
    /// <summary>
    /// The dialog helpers of the library globals: owner lookup, messages and the touch keypads.
    /// </summary>
    public static partial class mg
    {
        /// <summary>
        /// The application's active window, else its main window; the owner of the dialogs.
        /// </summary>
        public static Window GetActiveWindow()
        {
            if (Application.Current == null)
                return null;
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
        }

        /// <summary>
        /// Shows the message; with yesNo it asks and returns true for Yes. A plain message returns
        /// true when closed with OK.
        /// </summary>
        public static bool Message(string msg, bool yesNo = false)
        {
            return new MessageWindow(msg, "30", yesNo).IsOk;
        }

        /// <summary>
        /// Asks OK/Cancel; true on OK.
        /// </summary>
        public static bool Confirm(string msg)
        {
            return new OkCancelWindow(msg, "30").IsOk;
        }

        /// <summary>
        /// In touch mode a press on a text box opens the on-screen keyboard on its text, and the
        /// result goes back into the box (through its binding, if any).
        /// </summary>
        public static void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (!m_bTouchMode || box == null || box.IsReadOnly)
                return;
            e.Handled = true;
            OnScreenKeyBoard.Edit(box);
        }

        /// <summary>
        /// Opens the number pad on the box's text with the box's Tag as options (e.g. "Units
        /// s/ms/cy"). Without a Tag the number alone is written back, with one the number and
        /// the chosen unit. Focus is dropped so a LostFocus binding commits.
        /// </summary>
        public static void EntryBoxMouseDown(TextBox box)
        {
            if (box.IsReadOnly)
                return;
            NumberPad pad = new NumberPad(null);
            pad.m_TagOptions = box.Tag == null ? "" : box.Tag.ToString();
            pad.m_InitialValue = box.Text;
            pad.ShowDialog();
            if (pad.ResultValue != pad.Discard)
            {
                if (pad.m_TagOptions == "")
                    box.Text = StripToNum(pad.ResultValue);
                else
                    box.Text = pad.ResultValue + pad.m_Units;
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(box), null);
            }
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Asks On or Off for the page break; null when cancelled.
        /// </summary>
        public static bool? ChangePageBreak(bool current)
        {
            Picker picker = new Picker(new List<string> { Properties.Resources.On, Properties.Resources.Off }, 200);
            picker.Prompt = PageBreakString(current);
            if (picker.ShowDialog() != true)
                return null;
            return (int)picker.RetVal == 0;
        }
    }
}
