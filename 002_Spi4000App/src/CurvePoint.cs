using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Spi4000App
{
    /// <summary>
    /// One point of a trip curve or a result: X is the current (or multiple), Y the time. Curve
    /// scripts write X and Y through COM, so the class is visible to COM. Color is only set for
    /// result points and only read when they are drawn.
    /// </summary>
    [ComVisible(true)]
    public class CurvePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Brush Color { get; set; }

        public CurvePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public CurvePoint(double x, double y, SolidColorBrush color) : this(x, y)
        {
            Color = color;
        }

        public CurvePoint(System.Windows.Point p) : this(p.X, p.Y)
        {
        }
    }
}
