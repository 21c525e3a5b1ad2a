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
