/*
 * Runs a dialog that calibrates one meter range and sub-range at a time: the two combo boxes
 * select a CalPoint, whose offset and gain are read from and written through spiInterface. Find
 * runs on a worker thread and pulses again and again, scaling the output percentage until the
 * measured sub-range matches the selected one. Pulse then runs one longer pulse so a reference
 * reading can be entered, and Adjust rescales the gain from it. The worker threads and the UI
 * thread share m_bRunning, PercentOutput, SubRangeFound and ReadingDone. The visibility properties
 * read these to walk the user through Find, Pulse, Adjust and Write in that order, and Refresh
 * rebinds the whole window to show new values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;

namespace Spi4000App
{
    /// <summary>
    /// Calibration values for one sub-range. PercentOut holds the output percentage at which Find
    /// last reached that sub-range, and stays 0 until a Find succeeds.
    /// </summary>
    public class CalPoint
    {
        public double Gain;
        public double Offset;
        public double PercentErr ;
        public double PercentOut ;

        /// <summary>
        /// Copies all four values into a new object, so the snapshot kept in m_LastCalPoint does
        /// not change when m_CalPoint is edited in place.
        /// </summary>
        public CalPoint Clone()
        {
            return new CalPoint { Gain = Gain, Offset = Offset, PercentErr = PercentErr, PercentOut = PercentOut };
        }
    }

    /// <summary>
    /// Holds the points of one meter range, indexed by the zero-based sub-range index from
    /// SubRangeBox.
    /// </summary>
    public class CalRange
    {
        public CalPoint[] Point = g.Populate(new CalPoint[10]);
    }

    /// <summary>
    /// Interaction logic for ManualCalDlg.xaml
    /// </summary>
    public partial class ManualCalDlg : Window
    {
        /// <summary>
        /// Output percentage for the next pulse; Find scales it between pulses and Pulse copies it
        /// into controlParms.
        /// </summary>
        public double PercentOutput;
        /// <summary>
        /// Cycle count used by the Pulse button. OnRangeChange resets it for each range, while Find
        /// always pulses with 8 cycles.
        /// </summary>
        public double PulseCycles = 30;
        /// <summary>
        /// Stays NaN until a value is entered, which keeps the Adjust button hidden; OnPulse sets
        /// it back to NaN.
        /// </summary>
        public double StandardCurrent = double.NaN;
        public double MeterReading = double.NaN;
        public double MeterScale = 1;
        /// <summary>
        /// Target reading for Find, which is the selected sub-range index plus one.
        /// </summary>
        double DesiredSubRange;

        public ControlParms controlParms = new ControlParms();

        /// <summary>
        /// One worker thread is shared by Find and Pulse, and neither handler starts a new one
        /// while it is alive.
        /// </summary>
        private Thread m_ExecutionThread;
        /// <summary>
        /// Set by the worker thread at its start and end; the visibility properties read it to hide
        /// controls while a run is going on.
        /// </summary>
        private bool m_bRunning = false;

        const int NumRanges = 4;
        const int NumSubRanges = 10;

        CalRange [] Ranges;
        public string LatchCalOffsetStr;
        public string LatchCalGainStr ;
        public bool Copied;

        /// <summary>
        /// The point of Ranges selected by the two boxes. ReadCal, the Gain and Offset setters and
        /// OnAdjustCal all write into it in place.
        /// </summary>
        private CalPoint m_CalPoint ;
        /// <summary>
        /// Snapshot taken after a read or an adjustment; WriteVis compares gains against it.
        /// </summary>
        private CalPoint m_LastCalPoint ;

        /// <summary>
        /// SubRangeFound enables Pulse after a Find, and ReadingDone enables Adjust after a Pulse;
        /// a range change clears both.
        /// </summary>
        bool SubRangeFound = false;
        bool ReadingDone = false;

        bool bInitilzied = false;

        /// <summary>
        /// m_CalPoint and its snapshot are set before InitializeComponent, so the getters that read
        /// them have an object. bInitilzied stays false until the end, so OnRangeChange ignores
        /// selection changes raised while the boxes are set up. DataContext is set last, so the
        /// first binding pass sees the values ReadCal loaded.
        /// </summary>
        public ManualCalDlg()
        {
            Ranges = g.Populate (new CalRange[g.NUM_RANGES]);
 
            m_CalPoint = Ranges [ 0].Point [0];
            m_LastCalPoint = m_CalPoint.Clone();

            InitializeComponent();

            SubRangeBox.SelectedIndex = 0;
            MeterRangeBox.SelectedIndex = 0;

            UpdateCalPoint();
            ReadCal();

            DataContext = this;
            bInitilzied = true;
        }

        private void UpdateCalPoint()
        {
            // Must run before ReadCal, which writes the values it reads into whichever point this
            // selects. For example, range index 2 and sub-range index 4 select Ranges[2].Point[4].
            m_CalPoint = Ranges[(int)MeterRange].Point[SubRange];
        }

        public int SubRange { get { return SubRangeBox.SelectedIndex; } }

        MeterRanges MeterRange { get { return (MeterRanges) MeterRangeBox.SelectedIndex; } }

        /// <summary>
        /// When the text does not parse, TryParse sets its out value to 0, so invalid input in
        /// these setters stores 0 instead of keeping the old value.
        /// </summary>
        public string PercentOutputStr { get { return PercentOutput.ToString("F2"); } set { double.TryParse(value, out PercentOutput); } }

        public string PulseCyclesStr { get { return PulseCycles.ToString("F1"); } set { double.TryParse(value, out PulseCycles); } }

        public string SpiCurrentStr { get { return g.spiInterface.MeasuredCurrent.ToString("F2"); } }

        public string SpiOffsetString { get { return g.spiInterface.DcCurrent.ToString("F2"); } }

        public string PercentErrStr {
            get {
                // Percent error of the measured current against the reference. For example, a
                // reference of 2500 and a measured 2450 give (2500 − 2450) / 2500 × 100 = 2.00.
                // NaN fails the >= test, so with no reference entered it shows "-".
                if (StandardCurrent >= 0 ) return ((StandardCurrent - g.spiInterface.MeasuredCurrent) / StandardCurrent * 100).ToString("F2"); 
                return "-" ;
            }
        }

        /// <summary>
        /// Adjust appears only after a pulse reading has finished and a reference has been entered,
        /// and never during a run.
        /// </summary>
        public Visibility AdjustVis { get { if (m_bRunning || !ReadingDone || StandardCurrent.Equals(double.NaN)) return Visibility.Hidden; else return Visibility.Visible; } }
        public Visibility ReadVis { get { if (m_bRunning) return Visibility.Hidden; else return Visibility.Visible; } }
        /// <summary>
        /// Only the gain is compared, so the Write button shows while the gain differs from the
        /// last snapshot.
        /// </summary>
        public Visibility WriteVis { get { if (m_bRunning || (m_CalPoint.Gain == m_LastCalPoint.Gain ))  return Visibility.Collapsed; else return Visibility.Visible; } }
        public Visibility FindVis { get { if (m_bRunning) return Visibility.Collapsed; else return Visibility.Visible; } }
        public Visibility PulseVis { get { if (m_bRunning || !SubRangeFound) return Visibility.Collapsed; else return Visibility.Visible; } }
        public Visibility IsRunningVis { get { if (!m_bRunning) return Visibility.Collapsed; else return Visibility.Visible; } }
        public Visibility IsNotRunningVis { get { if (m_bRunning) return Visibility.Collapsed; else return Visibility.Visible; } }

        public string MeterRangeStr { get { return MeterRangeBox.Text; } }
        public string MeterSubRangeStr { get { return SubRangeBox.Text; } }

        public Visibility AbortVis { get { if (!m_bRunning) return Visibility.Collapsed; else return Visibility.Visible; } }

        public Visibility SaveVis { get { if (m_bRunning) return Visibility.Collapsed; else return Visibility.Visible; } }

        /// <summary>
        /// Green when the measured sub-range is within 0.2 of the selected index plus one. Index 2
        /// targets 3, so a reading of 3.15 is green and 3.3 is red.
        /// </summary>
        public string SubRangeColor { get { if (Math.Abs (g.spiInterface.OutputMeterSubRange - (SubRangeBox.SelectedIndex + 1)) > .2) return Colors.Red.ToString(); 
                return Colors.Green.ToString(); } }

        public string CalOffsetStr { get { if (!m_CalPoint.Offset.Equals (double.NaN)) return m_CalPoint.Offset.ToString("F4"); else return "-"; } set { double.TryParse(value, out m_CalPoint.Offset); } }
        public string StandardCurrentStr { get { if ( !StandardCurrent.Equals (double.NaN)) return StandardCurrent.ToString("F1"); else return ""; } set { double.TryParse(value, out var val); StandardCurrent = val; Refresh(); } }
        /// <summary>
        /// The reference current is the meter reading times the scale. For example, 2.5 × 1000 =
        /// 2500 A. A new scale rescales an entered reading.
        /// </summary>
        public string MeterReadingStr { get { if (!MeterReading.Equals(double.NaN)) return MeterReading.ToString("F3"); else return ""; } set { double.TryParse(value, out var val); MeterReading = val; ScaleMeterCurrent(); Refresh(); } }
        /// <summary>
        /// A new scale is applied at once to a reading already entered; with no reading, only the
        /// scale is stored.
        /// </summary>
        public string MeterScaleStr { get { if (!MeterScale.Equals(double.NaN)) return MeterScale.ToString("F3"); else return ""; } set { double.TryParse(value, out var val); MeterScale = val; if (!MeterReading.Equals(double.NaN)) ScaleMeterCurrent(); Refresh(); } }

        public string SpiSubRangeStr { get { return g.spiInterface.OutputMeterSubRange.ToString("F2"); } }
        public string ReadOnly { get { if ( ! m_bRunning) return "False"; else return "True"; } }
        public string PasteVisible {  get { if (!Copied) return "False"; else return "True"; } }
        public string CalGainStr { get { if (!m_CalPoint.Gain.Equals(double.NaN)) return m_CalPoint.Gain.ToString("F4"); else return "-"; } set { double.TryParse(value, out m_CalPoint.Gain); Refresh(); } }

        /// <summary>
        /// Assigning the same object to DataContext raises no change, so it is cleared first. Every
        /// binding then reads its property from this window again.
        /// </summary>
        void Refresh()
        {
            object item = this.DataContext;
            this.DataContext = "";
            this.DataContext = item;
        }

        private void OnRangeChange(object sender, SelectionChangedEventArgs e)
        {
            if (bInitilzied)
            {
                SubRangeFound = false;
                ReadingDone = false;

                // Pulse length per range: 300 cycles for A40 and A400, 120 for A4000, and 60 for
                // any other range.
                if ( MeterRange== MeterRanges.A400 || MeterRange == MeterRanges.A40) PulseCycles = 300;
                else if (MeterRange == MeterRanges.A4000) PulseCycles = 120;
                else PulseCycles = 60;

	            UpdateCalPoint();
                ReadCal();
                Refresh();
            }

        }

        void ScaleMeterCurrent()
        {
            StandardCurrent = MeterReading * MeterScale;
        }

        void ReadCal()
        {
            g.spiInterface.GetCal(0, MeterRange, SubRangeBox.SelectedIndex, out m_CalPoint.Offset, out m_CalPoint.Gain);

            // A zero gain read from the device is replaced by 1 and written back, so later
            // adjustments, which multiply the gain, start from a nonzero base.
            if (m_CalPoint.Gain == 0)
            {
                m_CalPoint.Gain = 1;
                g.spiInterface.SetCal(0, MeterRange, SubRangeBox.SelectedIndex, m_CalPoint.Offset, m_CalPoint.Gain);
            }

            // The snapshot is taken after the read, so the Write button stays hidden until the
            // gain is edited.
            m_LastCalPoint = m_CalPoint.Clone();
      }

        private void OnReadCal(object sender, RoutedEventArgs e)
        {
            // Unlike ReadCal, this does not renew m_LastCalPoint, so WriteVis keeps comparing
            // against the earlier snapshot.
            g.spiInterface.GetCal(0, MeterRange, SubRangeBox.SelectedIndex, out m_CalPoint.Offset, out m_CalPoint.Gain);
            Refresh();
        }
 
        private void OnFind(object sender, RoutedEventArgs e)
        {
            // A second click before the running thread has hidden the button starts nothing.
            if (m_ExecutionThread != null && m_ExecutionThread.IsAlive) return;
            g.spiInterface.CalMode(true);
            g.bAbort = false;

            // Starting output for each range. The switch has no default, so any other range keeps
            // the previous PercentOutput.
            switch (MeterRange)
            {
                case MeterRanges.A40: PercentOutput = .1; break;
                case MeterRanges.A400: PercentOutput = .1; break;
                case MeterRanges.A4000: PercentOutput = 2; break;
                case MeterRanges.A40000: PercentOutput = 5; break;
            }

            // From the second sub-range on, Find starts at the percentage that reached the
            // sub-range below, if that one has been found.
            if (SubRange > 0)
            {
                var MinPercentOut = Ranges[(int)MeterRange].Point[SubRange - 1].PercentOut;
                if (MinPercentOut > 0) PercentOutput = MinPercentOut;
            }

            // Compared with OutputMeterSubRange, so index 2 targets a reading of 3.
            DesiredSubRange = SubRange + 1 ;

            controlParms.MeterRange = MeterRange;

            // The guard above has already returned if the old thread is alive, so here the
            // reference can only point to a finished thread.
            if (m_ExecutionThread != null)
            {
                m_ExecutionThread = null;
            } 

            m_ExecutionThread = new Thread(new ThreadStart(RunBackgroundFind));
            m_ExecutionThread.Name = "Execution Background Find";
            m_ExecutionThread.Start();
        }


        private void OnPulse(object sender, RoutedEventArgs e)
        {
            if (m_ExecutionThread != null && m_ExecutionThread.IsAlive) return;
            controlParms.MeterRange = MeterRange;

            if (m_ExecutionThread != null)
            {
                m_ExecutionThread = null;
            }

            m_ExecutionThread = new Thread(new ThreadStart(RunBackgroundPulse));
            m_ExecutionThread.Name = "Execution Background Find";
            m_ExecutionThread.Start();

            // Runs on the UI thread right after the pulse starts. It drops the old reference, so
            // Adjust stays hidden until a new reading is entered.
            StandardCurrent = double.NaN;

        }

        private void OnAbort(object sender, RoutedEventArgs e)
        {
            g.spiInterface.Abort();
            Refresh();
        }

        /// <summary>
        /// Blocks the calling thread for at least 1.2 s, then polls Query every 200 ms until the
        /// state is DONE or TRIP or g.bAbort is set. It is called only from the worker threads.
        /// </summary>
        private void Pulse()
        {
            g.bAbort = false;
            controlParms.fPercentOutput = PercentOutput;
            controlParms.fMaxCurrent = 40000;
            g.spiInterface.controlParms = controlParms;

            g.spiInterface.SetRange(controlParms.MeterRange);
            Thread.Sleep(1000);
            g.spiInterface.Pulse();
            Thread.Sleep(200);
            g.spiInterface.Query();

            while (!g.bAbort && (g.spiInterface.State != SpiInterface.STATE.DONE && g.spiInterface.State != SpiInterface.STATE.TRIP))
            {
                Thread.Sleep(200);
                g.spiInterface.Query();
            }
        }

        protected void BackgroundRefresh()
        {
            // WPF elements may only be touched from their dispatcher thread, so the worker threads
            // queue Refresh there at Background priority instead of calling it directly.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>  
            {
                Refresh();
            })); 
        }

        protected void RunBackgroundFind()
        {
            Logger.Log( "In background Find");

            m_bRunning = true;
            BackgroundRefresh();

            // Weight applied to the relative error: 0.5 for the first correction and 0.9 for the
            // rest.
            double w = .5;
            // Cleared so that a Find ending without a match leaves no old percentage for the next
            // sub-range to start from.
            m_CalPoint.PercentOut = 0;

            try
            {
                g.bAbort = false;
                controlParms.fPulseCycles = 8;

                while (!g.bAbort)
                {
                    if (PercentOutput > 100) PercentOutput = 100;
                    Pulse();
                    g.Sleep (500);

                    // The search is done when the measured sub-range is within 0.08 of the target,
                    // and the percentage that reached it is stored in the point.
                    if (Math.Abs (DesiredSubRange - g.spiInterface.OutputMeterSubRange ) < 0.08)
                    {
                        m_CalPoint.PercentOut = PercentOutput;
                        break;
                    }

                    // The relative error is weighted by w. With target 3 and reading 2 on the
                    // first pass, (3 − 2) / 2 × 0.5 = 0.25, so a PercentOutput of 2 becomes 2.5.
                    // With target 5 and reading 1 on a later pass, 1 + 4 × 0.9 = 4.6, which is
                    // clamped to 3.
                    double fError = (DesiredSubRange - g.spiInterface.OutputMeterSubRange) / g.spiInterface.OutputMeterSubRange;
                    fError *= w;
                    double Correction = 1 + fError;
                    if (Correction > 3) Correction = 3;
                    w = .9;

                    // After a breaker trip the correction is not applied: the output rises by 20 %
                    // and the flag is cleared. Error code 6 halves the output and resets the
                    // interface instead.
                    if (g.spiInterface.bBreakerTrip)
                    {
                        PercentOutput *= 1.2;
                        g.spiInterface.bBreakerTrip = false;
                    }
                    else if (g.spiInterface.ErrorCode == 6)
                    {
                        PercentOutput *= .5;
                        g.bAbort = false;
                        g.spiInterface.Reset();
                    }
                    else PercentOutput *= Correction ;

                    Logger.Log("Correction = " + Correction.ToString("F2") + "   PercentOutput = " + PercentOutput.ToString("F2"));
                    BackgroundRefresh();
                    // The loop also stops once the output reaches 100 or falls below 0.0005,
                    // leaving PercentOut at 0.
                    if (PercentOutput >= 100 ) break;
                    if (PercentOutput < .0005) break;
                    g.Sleep(500);

                }
                // Set after every exit from the loop, including an abort or a limit, which makes
                // Pulse available. An exception skips it.
                SubRangeFound = true;
            }
            catch (Exception e)
            {
                Logger.Log("Find", e);
            }

            // Also runs after a caught exception, so the controls hidden during the run come back.
            m_bRunning = false;
            BackgroundRefresh();
        }

        protected void RunBackgroundPulse()
        {
            Logger.Log("In background Pulse");

            m_bRunning = true;
            BackgroundRefresh();

            // Uses the cycle count for the range, unlike Find, which uses 8.
            controlParms.fPulseCycles = PulseCycles;

            try
            {
                g.spiInterface.CalMode (true);
                Pulse();
                // Set whenever Pulse returns without throwing, including after an abort.
                ReadingDone = true;
            }
            catch (Exception e)
            {
                Logger.Log("Pulse", e);
            }

            m_bRunning = false;

          BackgroundRefresh();
        }

        private void OnAdjustCal(object sender, RoutedEventArgs e)
        {
            // Skipped when no positive current was measured, which avoids a division by zero or a
            // change of sign.
            if (g.spiInterface.MeasuredCurrent > 0)
            {
                // Scales the gain by reference over measured current: 2500 / 2450 ≈ 1.0204, so a
                // gain of 1 becomes 1.0204. The DC current is added to the offset. The result is
                // written to the device and the snapshot is renewed, which hides Write.
                var CalAdjust = StandardCurrent / g.spiInterface.MeasuredCurrent;

                m_CalPoint.Gain *= CalAdjust;
                m_CalPoint.Offset += g.spiInterface.DcCurrent;

                g.spiInterface.SetCal(0, MeterRange, SubRange, m_CalPoint.Offset, m_CalPoint.Gain);

                m_LastCalPoint = m_CalPoint.Clone();

                Refresh();
            }
        }


        private void OnWriteCal(object sender, RoutedEventArgs e)
        {
            // Switches the interface to cal mode and waits a short g.Sleep before writing the
            // point for the current range and sub-range.
            g.spiInterface.CalMode(true);
            g.Sleep(2);
            g.spiInterface.SetCal(0, MeterRange, SubRangeBox.SelectedIndex, m_CalPoint.Offset, m_CalPoint.Gain);
        }

        private void OnHelp(object sender, MouseButtonEventArgs e)
        {
            new PelneRix.MessageWindow("Jordan to write help", "30");
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void OnCopy(object sender, RoutedEventArgs e)
        {
            // Stores the formatted text, so a paste restores the values rounded to four decimals.
            LatchCalGainStr = CalGainStr;
            LatchCalOffsetStr = CalOffsetStr;
            Copied = true;

            Refresh();
        }

        private void OnPaste(object sender, RoutedEventArgs e)
        {
            // These go through the setters, which parse the text into the current point; the gain
            // setter also refreshes the window.
            CalGainStr = LatchCalGainStr;
            CalOffsetStr = LatchCalOffsetStr;
            Refresh();
        }

        private void OnSaveCal(object sender, RoutedEventArgs e)
        {
            g.spiInterface.SaveCal();
        }
    }
}
