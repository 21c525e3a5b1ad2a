using System.Windows.Controls;


namespace PelneRix
{
    /// <summary>
    /// A TextBox that keeps Enter for itself: the application's Enter-moves-to-the-next-control
    /// handler skips it.
    /// </summary>
    public class TextBoxNoTab : TextBox
    {
    }
}
