using System;

namespace Spi4000App
{
    /// <summary>
    /// A straight line on log10-log10 axes. Example: slope -2 through (1, 100) gives 1 at X 10.
    /// A line through two points with the same X is vertical and returns the first point's Y.
    /// </summary>
    public class LogLine
    {
        private double m_LogX0;
        private double m_LogY0;
        private double m_Slope;
        private bool m_bVertical;

        public LogLine(System.Windows.Point p1, System.Windows.Point p2)
        {
            m_LogX0 = Math.Log10(p1.X);
            m_LogY0 = Math.Log10(p1.Y);
            double dX = Math.Log10(p2.X) - m_LogX0;
            m_bVertical = dX == 0;
            m_Slope = m_bVertical ? 0 : (Math.Log10(p2.Y) - m_LogY0) / dX;
        }

        /// <summary>
        /// Slope is the log-log slope, the negated exponent of t = k / I^n.
        /// </summary>
        public LogLine(double slope, double x0, double y0)
        {
            m_Slope = slope;
            m_LogX0 = Math.Log10(x0);
            m_LogY0 = Math.Log10(y0);
        }

        public double FofX(double x)
        {
            if (m_bVertical)
            {
                return Math.Pow(10, m_LogY0);
            }
            return Math.Pow(10, m_LogY0 + m_Slope * (Math.Log10(x) - m_LogX0));
        }
    }
}
