namespace PelneRix
{
    /// <summary>
    /// A pass/fail result. Results are stored by name (ToString) and read back with Enum.Parse,
    /// so these names are what saved files carry. Blank is "no result"; Empty is what
    /// PassFailEmpty.Select returns when nothing was chosen.
    /// </summary>
    public enum PFE
    {
        Blank,
        Pass,
        Fail,
        Empty
    }

    public static class PfeExtensions
    {
        /// <summary>
        /// Folds another result into this one: Fail wins over Pass, and Pass over Blank.
        /// </summary>
        public static void Update(this ref PFE self, PFE other)
        {
            if (other == PFE.Fail) self = PFE.Fail;
            else if (other == PFE.Pass && self != PFE.Fail) self = PFE.Pass;
        }
    }
}
