namespace PelneRix
{
    /// <summary>
    /// One point of a curve as the curve interpreter fills it: x is the current (or multiple),
    /// y the time.
    /// </summary>
    public class CurvePoint
    {
        public double x;
        public double y;

        public CurvePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
