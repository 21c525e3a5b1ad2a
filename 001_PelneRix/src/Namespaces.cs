// Namespaces that the program's files import. The program uses nothing in PelneRix.Resources and
// PelneRix.IconSpace; each holds one small type so that it exists.

namespace PelneRix.Resources
{
    /// <summary>
    /// The library's strings are PelneRix.Properties.Resources.
    /// </summary>
    public static class LibraryResources
    {
    }
}

namespace PelneRix.IconSpace
{
    public static class Icons
    {
    }
}

namespace PelneRix.CustomMessageDialog.ButtonClickStates
{
    /// <summary>
    /// Which button closed a message dialog.
    /// </summary>
    public enum ButtonClickState
    {
        None,
        Yes,
        No
    }
}
