/*
 * Draws a log-log trip-curve graph on a canvas. BreakerGraphModel gathers the minimum and maximum
 * band curves from g.Data.BreakerInfo and the result points from g.Data.ResultPlotPoints, then
 * raises PropertyChanged. BreakerGraph redraws the whole canvas on that event, on a size change
 * and on a new test line. Redraw clears the canvas, fits decade ranges around every positive point
 * and then draws the grid, traces, result dots and test bar. ToScreen reads the ranges that
 * SetRanges writes, so within Redraw it must run after SetRanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Spi4000App
{
    /// <summary>
    /// What the trip-curve graph shows: the band, a reference trace and the result points, in
    /// amps or multiples as BreakerInfo's plot flag for phase or ground says.
    /// </summary>
    public class BreakerGraphModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through RaisePropertyChange; BreakerGraph's handler redraws on every raise.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsPlotGround { get; set; }
        public bool IsTraceSelectionVisible { get; set; } = true;
        public List<CurvePoint> MinLine { get; set; } = new List<CurvePoint>();
        public List<CurvePoint> MaxLine { get; set; } = new List<CurvePoint>();
        public List<CurvePoint> RefLine { get; set; } = new List<CurvePoint>();
        public List<CurvePoint> Results { get; set; } = new List<CurvePoint>();
        public string CyclesOrSeconds { get; set; } = "";
        public string CurrentOrMult { get; set; } = "";
        /// <summary>
        /// Taken from g.Data.traceSelection when the model is created; the checkbox handlers write
        /// into its IsPhase and IsAfAl arrays.
        /// </summary>
        public TraceSelection traceSelection { get; set; } = g.Data.traceSelection;

        /// <summary>
        /// Results and the test line are in amps; this scales their X to the plotted unit.
        /// </summary>
        public double XScale { get; private set; } = 1;

        public void Refresh()
        {
            BreakerInfoClass bi = g.Data.BreakerInfo;
            MinLine = bi.GetMinPlotCurve(IsPlotGround);
            MaxLine = bi.GetMaxPlotCurve(IsPlotGround);
            // Reset to 1 on every refresh so a plot in amps draws results unscaled.
            XScale = 1;
            if (!(IsPlotGround ? bi.IsGroundPlotCurrent : bi.IsPlotCurrent))
            {
                // The same base as BreakerInfoClass.ToMultCurve.
                double f = bi.BaseCurrent(IsPlotGround);
                // When BaseCurrent gives 1, the pickup current of the ground or long-time element
                // becomes the base instead; with an 800 A pickup, XScale is 1/800, so a 1600 A
                // result plots at 2.
                if (f == 1)
                {
                    f = IsPlotGround ? g.GroundElement.PickupCurrent : g.LongTimeElement.PickupCurrent;
                }
                XScale = 1 / f;
            }
            // Result points are rebuilt before they are copied, so the graph shows the current
            // data.
            g.Data.UpdateResultsPoints();
            Results = new List<CurvePoint>();
            // Row 1 of ResultPlotPoints holds ground points and row 0 phase points; each phase's
            // list is appended, and a null list adds nothing.
            for (int phase = 0; phase < g.NUM_PHASES; phase++)
            {
                List<CurvePoint> pts = g.Data.ResultPlotPoints[IsPlotGround ? 1 : 0, phase];
                if (pts != null)
                {
                    Results.AddRange(pts);
                }
            }
            // The name itself carries no meaning, since the subscriber redraws for any name.
            RaisePropertyChange("Refresh");
        }

        /// <summary>
        /// The graph redraws on any name.
        /// </summary>
        public void RaisePropertyChange(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The log-log trip-curve graph, drawn on a canvas: time against current or multiple.
    /// </summary>
    public partial class BreakerGraph : UserControl
    {
        public BreakerGraphModel model { get; } = new BreakerGraphModel();

        /// <summary>
        /// Margins for the labels: 44 px at the left for Y values and 18 px at the bottom for X
        /// values; the plot area is the canvas minus these.
        /// </summary>
        private const double c_Left = 44;
        private const double c_Bottom = 18;
        /// <summary>
        /// Base-10 exponents of the axis ends, set on every Redraw by SetRanges.
        /// </summary>
        private double m_LogX0, m_LogX1, m_LogY0, m_LogY1;
        private double[] m_TestLine;
        private bool m_bTestPass;

        public BreakerGraph()
        {
            InitializeComponent();
            model.PropertyChanged += (s, e) => Redraw();
        }

        public void Refresh()
        {
            model.Refresh();
        }

        /// <summary>
        /// The live test bar from (x1,y1) to (x2,y2), in amps and seconds, green on pass and red
        /// on fail. All zero removes it.
        /// </summary>
        public void SetTestLine(double x1, double y1, double x2, double y2, bool bPass, bool bTiming)
        {
            // Values are kept in amps and seconds; XScale is applied only when the bar is drawn.
            m_TestLine = (x1 == 0 && y1 == 0 && x2 == 0 && y2 == 0) ? null : new double[] { x1, y1, x2, y2 };
            m_bTestPass = bPass;
            Redraw();
        }

        public void ClearCurves()
        {
            model.MinLine = new List<CurvePoint>();
            model.MaxLine = new List<CurvePoint>();
            model.RefLine = new List<CurvePoint>();
            Redraw();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        private void OnPhaseSelection(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // The checkbox Tag holds the index as text, such as "0" for phase A; Refresh then
            // raises the change that redraws.
            model.traceSelection.IsPhase[int.Parse((string)cb.Tag)] = cb.IsChecked == true;
            model.Refresh();
        }

        private void OnAfAlSelection(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            model.traceSelection.IsAfAl[int.Parse((string)cb.Tag)] = cb.IsChecked == true;
            model.Refresh();
        }

        private Point ToScreen(double x, double y)
        {
            double w = PlotCanvas.ActualWidth - c_Left;
            double h = PlotCanvas.ActualHeight - c_Bottom;
            // With X running over decades 0 to 2 and a 400 px plot width, x = 10 gives log 1,
            // halfway, so 44 + 200 = 244. Y is subtracted from the height because canvas Y grows
            // downward.
            return new Point(c_Left + (Math.Log10(x) - m_LogX0) / (m_LogX1 - m_LogX0) * w,
                             h - (Math.Log10(y) - m_LogY0) / (m_LogY1 - m_LogY0) * h);
        }

        /// <summary>
        /// The axes run over whole decades around everything drawn, at least 1 to 100 by 0.01 to
        /// 1000.
        /// </summary>
        private void SetRanges(List<Point> all)
        {
            // Default ranges before widening: 10^0 to 10^2 on X and 10^-2 to 10^3 on Y. A point
            // with X = 0.5 gives floor(-0.301) = -1, so X then starts at 0.1.
            m_LogX0 = 0; m_LogX1 = 2; m_LogY0 = -2; m_LogY1 = 3;
            foreach (Point p in all)
            {
                m_LogX0 = Math.Min(m_LogX0, Math.Floor(Math.Log10(p.X)));
                m_LogX1 = Math.Max(m_LogX1, Math.Ceiling(Math.Log10(p.X)));
                m_LogY0 = Math.Min(m_LogY0, Math.Floor(Math.Log10(p.Y)));
                m_LogY1 = Math.Max(m_LogY1, Math.Ceiling(Math.Log10(p.Y)));
            }
        }

        private void AddLine(Point a, Point b, Brush brush, double thickness = 1)
        {
            PlotCanvas.Children.Add(new Line { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, Stroke = brush, StrokeThickness = thickness });
        }

        private void AddLabel(string text, double x, double y)
        {
            TextBlock t = new TextBlock { Text = text, Foreground = Brushes.Gray, FontSize = 10 };
            Canvas.SetLeft(t, x);
            Canvas.SetTop(t, y);
            PlotCanvas.Children.Add(t);
        }

        private void AddTrace(List<CurvePoint> trace, Brush brush, bool bDashed = false)
        {
            Polyline line = new Polyline { Stroke = brush, StrokeThickness = 2 };
            if (bDashed)
            {
                line.StrokeDashArray = new DoubleCollection { 4, 2 };
            }
            // Points with zero or negative coordinates are skipped, because their logarithm has no
            // place on the axes.
            foreach (CurvePoint p in trace.Where(p => p.X > 0 && p.Y > 0))
            {
                line.Points.Add(ToScreen(p.X, p.Y));
            }
            PlotCanvas.Children.Add(line);
        }

        private void Redraw()
        {
            TraceSelectionPanel.Visibility = model.IsTraceSelectionVisible ? Visibility.Visible : Visibility.Collapsed;
            PhaseA.IsChecked = model.traceSelection.IsPhase[0];
            PhaseB.IsChecked = model.traceSelection.IsPhase[1];
            PhaseC.IsChecked = model.traceSelection.IsPhase[2];
            AsFound.IsChecked = model.traceSelection.IsAfAl[0];
            AsLeft.IsChecked = model.traceSelection.IsAfAl[1];
            XTitle.Text = model.CurrentOrMult;
            YTitle.Text = model.CyclesOrSeconds;

            // The canvas is cleared first, so a canvas too small to plot on is left empty.
            PlotCanvas.Children.Clear();
            // Before layout the actual size is 0, so drawing is skipped until OnSizeChanged calls
            // Redraw again.
            if (PlotCanvas.ActualWidth <= c_Left || PlotCanvas.ActualHeight <= c_Bottom)
            {
                return;
            }
            // Only results are scaled by XScale, since the band and reference curves already come
            // in the plotted unit. The test bar is not part of this list, so it can reach outside
            // the axes.
            List<Point> all = model.MinLine.Concat(model.MaxLine).Concat(model.RefLine)
                .Select(p => new Point(p.X, p.Y))
                .Concat(model.Results.Select(p => new Point(p.X * model.XScale, p.Y)))
                .Where(p => p.X > 0 && p.Y > 0).ToList();
            SetRanges(all);

            // One vertical grid line per decade, labelled just below the bottom axis.
            for (double d = m_LogX0; d <= m_LogX1; d++)
            {
                Point p = ToScreen(Math.Pow(10, d), Math.Pow(10, m_LogY0));
                AddLine(new Point(p.X, 0), p, Brushes.DimGray);
                AddLabel(Math.Pow(10, d).ToString("G4"), p.X + 2, p.Y + 2);
            }
            // One horizontal grid line per decade, labelled in the left margin 12 px above the
            // line.
            for (double d = m_LogY0; d <= m_LogY1; d++)
            {
                Point p = ToScreen(Math.Pow(10, m_LogX0), Math.Pow(10, d));
                AddLine(p, new Point(PlotCanvas.ActualWidth, p.Y), Brushes.DimGray);
                AddLabel(Math.Pow(10, d).ToString("G4"), 2, p.Y - 12);
            }

            AddTrace(model.MinLine, Brushes.DodgerBlue);
            AddTrace(model.MaxLine, Brushes.OrangeRed);
            AddTrace(model.RefLine, Brushes.Yellow, true);
            foreach (CurvePoint r in model.Results.Where(p => p.X > 0 && p.Y > 0))
            {
                Point p = ToScreen(r.X * model.XScale, r.Y);
                // An 8 px dot centred on the point by the 4 px offsets; a result without a colour
                // is drawn white.
                Ellipse dot = new Ellipse { Width = 8, Height = 8, Fill = r.Color ?? Brushes.White };
                Canvas.SetLeft(dot, p.X - 4);
                Canvas.SetTop(dot, p.Y - 4);
                PlotCanvas.Children.Add(dot);
            }
            // The bar is drawn only when its start current is positive.
            if (m_TestLine != null && m_TestLine[0] > 0)
            {
                // Times are raised to the bottom of the Y axis, so a zero time lands on the axis
                // instead of a logarithm of zero; with m_LogY0 = -2, a time of 0 becomes 0.01.
                double y1 = Math.Max(m_TestLine[1], Math.Pow(10, m_LogY0));
                double y2 = Math.Max(m_TestLine[3], Math.Pow(10, m_LogY0));
                AddLine(ToScreen(m_TestLine[0] * model.XScale, y1), ToScreen(m_TestLine[2] * model.XScale, y2),
                    m_bTestPass ? Brushes.LimeGreen : Brushes.Red, 4);
            }
        }
    }
}
