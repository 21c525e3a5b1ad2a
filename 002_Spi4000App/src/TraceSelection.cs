namespace Spi4000App
{
    /// <summary>
    /// Which result points the graph plots: IsPhase by phase index, IsAfAl by AFAL (as found, as
    /// left). All are plotted at first.
    /// </summary>
    public class TraceSelection
    {
        public bool[] IsPhase = new bool[g.NUM_PHASES] { true, true, true, true };
        public bool[] IsAfAl = new bool[(int)AFAL.NUM] { true, true };
    }
}
