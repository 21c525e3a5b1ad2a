/*
 * Draws a round dial for the active element's percent output and sets that output from mouse
 * clicks. Percent maps to angle as 110° plus 3.2° per percent, measured in canvas coordinates,
 * leaving a 40° gap centred on straight down; DegreesFromPercentOutput and DegreesToPercentOutput
 * convert both ways. Ticks and labels are built in code on the XAML canvas and tracked in
 * m_TickObjects so Refresh can remove and redraw them at the current size. Display and clicks both
 * go through PercentOut, which reads and writes the global active element, so the dial holds no
 * value of its own.
 */
using System;
using System.Collections.Generic;
using PelneRix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Spi4000App
{
	public partial class PowerWheel : UserControl
	{
		Canvas canvasObj = new Canvas();
		/// <summary>
		/// Every line and label drawn by Line and Text, so Refresh can take them off the canvas
		/// before redrawing.
		/// </summary>
		protected List<UIElement> m_TickObjects = new List<UIElement>();

        /// <summary>
        /// Half of the unused gap at the bottom of the dial: the gap spans 40°, from 70° to 110°.
        /// </summary>
        private double deadSpaceDegrees = 20;

        public PowerWheel()
        {
            // PercentOut writes to g.ActiveElementObj, so constructing a wheel resets the active
            // element's output to 0.
            PercentOut = 0;
            this.InitializeComponent();
            this.DataContext = this;
            // Before the control has a parent WheelSize falls back to 500, so these first ticks
            // use that size until Refresh redraws them.
            UpdateTicks();
            DegreesFromPercentOutput(0);
       }

        private void OnWheelLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement parent = VisualTreeHelper.GetParent(this) as FrameworkElement;
            if(parent != null)
            {
                // Removed first, so a control loaded again keeps one handler.
                parent.SizeChanged -= OnParentSizeChanged;
                parent.SizeChanged += OnParentSizeChanged;
            }
            Refresh();
        }

        private void OnParentSizeChanged(object parentSender, SizeChangedEventArgs parentArgs)
        {
            Refresh();
        }

        protected void UpdateTicks()
		{
			// Draws 101 ticks, one per percent from 0 to 100; every tenth is longer, reaching in
			// to 0.85 instead of 0.92 of the radius, and gets a number label.
			for (int i=0; i<=100; i++)
			{
				double deg = DegreesFromPercentOutput(i) -0.2;
				double Size = 0.92;
				if(i % 10 == 0)
				{
					Size = 0.85;
					DegreeLabel(i);
				}
				Tick(deg, Size);
			}
        }
        public int WheelSize
		{
			get
			{
                // Takes the smaller of the parent's width and 1.1 times its height: a 400 high,
                // 600 wide parent gives h 440, w 600 and size 440. Without a FrameworkElement
                // parent both fall back to 500.
                double h = ((Parent as FrameworkElement)?.ActualHeight * 1.1) ?? 500;
                double w = (Parent as FrameworkElement)?.ActualWidth ?? 500;
                return (int)((h > w) ? w : h);
			}
        }
        public int HalfSize { get { return WheelSize / 2; } }

        public int WheelImgSize { get
            {
                return (int) (WheelSize * 0.9);
            }
        }
        /// <summary>
        /// GetXY uses this as the rim radius: half of WheelSize by integer division, as are the
        /// centre coordinates.
        /// </summary>
        private double Diameter { get { return (WheelSize/ 2); } }
        private double xCenter { get { return WheelSize /2; } }
        private double yCenter { get { return WheelSize/2; } }

		/// <summary>
		/// These three scale with WheelSize and are re-read when Refresh resets the DataContext.
		/// </summary>
		public double DallenoHeight
		{
			get
			{
				return WheelSize * 0.65;
			}
		}
		public double DallenoLeft
		{
			get
			{
				return WheelSize * 0.30;
			}
		}
		public double DallenoFont
		{
			get
			{
				return WheelSize / 10;
			}
		}
		protected void OnMouseDown(object sender, MouseEventArgs e)
		{
            // Clicks are ignored while g.bIsRunning is set.
            if (g.bIsRunning) return;
            bool bOk = true;
            if (sender is Canvas)
			{
				Point p = e.GetPosition((Canvas)sender);
				double deg = 0;
                double x = p.X - xCenter;
                double y = p.Y - yCenter;
                try
                {

                    // Clicks within 30 pixels of the centre open a number pad instead of reading
                    // an angle.
                    if (Math.Sqrt(x * x + y * y) < 30)
                    {
                        // Clicked in center, show numberPad
                       
                        NumberPad numpad = new NumberPad() { Description = Spi4000App.Properties.Resources.PercentOfTotalOutput };
                        numpad.m_InitialValue = PercentOut.ToString("N2") + " %";
                      
                        numpad.ShowDialog();

                        if (numpad.ResultValue == numpad.Discard)
                        {
                            bOk = false;
                        }
                        else
                        {
                            double perc = numpad.GetResultAsDouble();
                            // Values outside 0 to 100 are refused with a message and leave the
                            // output unchanged.
                            if (perc < 0 || perc > 100)
                            {
                                mg.Message(Spi4000App.Properties.Resources.PercentOutOfRange);
                                bOk = false;
                            }
                            else
                            {
                                deg = DegreesFromPercentOutput(perc);
                            }
                        }
                    }
                    else
                    {
                        // Atan covers only -90° to 90°, so clicks left of centre get 180° added
                        // and negative results 360°. Example: a click 10 left of and 10 above
                        // centre gives tan 1, 45°, then 225°, which DegreesToPercentOutput turns
                        // into 35.9375%.
                        double tang = y / x;
                        deg = ArcTan(tang);
                        if (x < 0)
                        {
                            deg += 180;
                        }
                        if (deg < 0)
                        {
                            deg += 360;
                        }
                    }
                }
                catch
                {
                    // Any exception in the block, including from the number pad, falls back to 90°
                    // below centre or 270° above, which map to 0% and 50%.
                    deg = (y > 0) ? 90 : 270;
                }
                if (bOk)
                {
                    // Writes the global output, rebinds this control, and clears bPulseApplied on
                    // the manual view model before refreshing it.
                    PercentOut = DegreesToPercentOutput(deg);
                    DataContext = null;
                    DataContext = this;
                    g.manualViewModel.bPulseApplied = false;
                    g.manualViewModel.Refresh();
                }

			}
		}
		/// <summary>
		/// Resets the DataContext to the same object so bindings re-read the size properties, then
		/// removes every drawn tick and label and draws them again; without the removal each
		/// refresh would stack another set.
		/// </summary>
		public void Refresh()
		{
            var ds = this.DataContext;
            this.DataContext = null;
            this.DataContext = ds;

            // Remove ticks!
            foreach (UIElement l in m_TickObjects)
            {
                canvas.Children.Remove(l);
            }
            m_TickObjects.Clear();
            UpdateTicks();
		}
		protected double DegreesToPercentOutput(double degrees)
		{
			// Inverse of DegreesFromPercentOutput: conv is 100/320 = 0.3125 percent per degree,
			// and angles below 110° are moved up by 360° to stay on the same sweep.
			double conv = (100 / (360 - deadSpaceDegrees - deadSpaceDegrees));
            double d1 = 90 + deadSpaceDegrees;
            if (degrees < d1)
            {
                degrees += 360;
            }
            double po = ((degrees - d1) * conv);
            // In the bottom gap, angles up to about 6.4° past the 100% mark (po up to 102) clamp
            // to 100 and the rest read as 0: 75° becomes 435°, po 101.5625, returned as 100; 90°
            // gives 106.25 and returns 0.
            if(po < 0 || po > 102)
            {
                po = 0;
            }
            if(po > 100)
            {
                po = 100;
            }
			return po;
		}
		protected double DegreesFromPercentOutput(double PercentOutput)
		{
			double conv = 3.6;	// 360 deg / 100 percent

            // With 20° dead space conv is 3.2° per percent: 0% is at 110°, 50% at 270° (straight
            // up on the canvas) and 100% at 430°, the same direction as 70°.
            conv = (360 - deadSpaceDegrees - deadSpaceDegrees) / (100);

            return  90 + deadSpaceDegrees + (PercentOutput * conv);
        }
		/// <summary>
		/// Reads and writes fPercentOutput of g.ActiveElementObj directly.
		/// </summary>
		public double PercentOut
		{
			set { g.ActiveElementObj.controlParms.fPercentOutput = value; }
			get { return g.ActiveElementObj.controlParms.fPercentOutput; }
		}
		public string PercentOutAngle
		{
			set
			{
			}
			get
			{
				// Angle from the 0% mark, which is percent times 3.2; 50% gives "160.0".
				return (DegreesFromPercentOutput(PercentOut) - 110).ToString("F1");
			}
		}

        /// <summary>
        /// Each line is added both to the canvas and to m_TickObjects.
        /// </summary>
        private void Line(double x1, double y1, double x2, double y2, Color color, double thickness = 1.0)
		{
			Line l = new Line();
			l.Stroke = new SolidColorBrush(color);
			l.StrokeThickness = thickness;
			l.X1 = x1;
			l.X2 = x2;
			l.Y1 = y1;
			l.Y2 = y2;
			canvas.Children.Add(l);
			m_TickObjects.Add(l);
		}
		/// <summary>
		/// Cos and Sin take degrees, and ArcTan returns degrees.
		/// </summary>
		protected double Cos(double degrees)
		{
			return Math.Cos(degrees / 360d * 2d * Math.PI);
		}
		protected double ArcTan(double tan)
		{
			return Math.Atan(tan) * 360d / 2d / Math.PI;
        }

		protected double Sin(double degrees)
		{
			return Math.Sin(degrees / 360d * 2d * Math.PI);
		}
		/// <summary>
		/// Canvas y grows downward, so angles increase clockwise on screen; Size is a fraction of
		/// the rim radius.
		/// </summary>
		protected void GetXY(double degrees, double Size, out double x, out double y)
		{
			x = xCenter + Diameter * Size * Cos(degrees);
			y = yCenter + Diameter * Size * Sin(degrees);
		}
		/// <summary>
		/// Draws from the rim inward to Size of the radius.
		/// </summary>
		protected void Tick(double degrees, double Size)
		{
			double x1, y1;
			GetXY(degrees, 1, out x1, out y1);
			double x2, y2;
			GetXY(degrees, Size, out x2, out y2);
			Line(x1, y1, x2, y2, Colors.White, 2.0);
		}
		private void DegreeLabel(int Output)
		{
			double degrees = DegreesFromPercentOutput(Output);
			double x, y;
			GetXY(degrees, 0.8, out x, out y);
			// The label sits at 0.8 of the radius and is turned by degrees + 90, so the 50 at the
			// top (270°) is upright and the others tilt with the dial.
			Text(x, y, Output.ToString(), degrees + 90, Colors.White);
		}
		private void Text(double x, double y, string text, double degrees, Color color)
		{
			Grid grd = new Grid() { Width = 100, Height = 100 };
			Label t = new Label()
			{
				Content = text,
				FontFamily = new FontFamily("Arial"),
				Foreground = new SolidColorBrush(color),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				VerticalContentAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				FontSize = 20,
				RenderTransformOrigin = new Point(0.5, 0.5),
				LayoutTransform = new RotateTransform(degrees)
			};
			// The 100 by 100 grid is centred on (x, y) by the 50 offsets, and the label is centred
			// inside it.
			Canvas.SetLeft(grd, x - 50);
			Canvas.SetTop(grd, y - 50);
			grd.Children.Add(t);
			canvas.Children.Add(grd);
			m_TickObjects.Add(grd);
		}
	}
}
