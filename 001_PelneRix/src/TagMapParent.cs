namespace PelneRix
{
    /// <summary>
    /// The owner of a row of records; its suffix (for example "_2") is appended to the names of
    /// the records that point to it.
    /// </summary>
    public class TagMapParent
    {
        public string m_Suffix { get; set; } = "";
    }
}
