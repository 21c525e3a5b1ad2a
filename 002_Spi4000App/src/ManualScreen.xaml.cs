/*
 * Handles the manual-test screen's button events, turning operator choices into control parameters
 * and starting momentary pulses or continuous output through g.Main. The screen and
 * ManualViewModel share one Mode and the active element's controlParms. Handlers write those
 * parameters, then call Refresh so the view model's bindings are read again. Requested-current
 * modes go through OnFindI, which seeds a start percent from the registry and caps the maximum
 * current before a popup confirms the run. Percent-out modes take their percent from PowerWheel
 * instead. Most handlers return at once while a test is running, and OnTestDone copies the meter
 * range the run ended with back into the settings.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Spi4000App
{
    //=========================================================
    /// Interaction logic for ManualScreen.xaml
    //=========================================================
    public partial class ManualScreen : BaseScreen
    {
        //---------------------------------------------------------
        //---------------------------------------------------------
        private enum ManualTestType
        {
            /// <summary>
            /// OnAddReport maps each value to a pair of flags on the new record: whether it is a
            /// timing test (m_IsTiming) and whether it is as-found (m_IsAsFound).
            /// </summary>
            AfPickup = 0,
            AfTiming,
            AlPickup,
            AlTiming,
        }

        /// <summary>
        /// OnFindI sets this and the first momentary BumpApplyPulse clears it, so only the first
        /// pulse after a find-I shows the pulse popup; later bumps pulse directly.
        /// </summary>
        private bool m_bFirstTime = true;
        /// <summary>
        /// Static, so the count carries on across screen instances; its lowest bit picks the
        /// simulated noise factor in OnApplyAgain.
        /// </summary>
        private static int sApplyAgainCount = 0;

        //---------------------------------------------------------
        //---------------------------------------------------------
        public ManualScreen()
        {
            // DataContext is assigned before InitializeComponent, so the bindings the XAML creates
            // resolve against the shared view model from the start.
            DataContext = g.manualViewModel;
            InitializeComponent();
            g.ActiveScreenViewModel = g.manualViewModel;
            // Zeroing the percent output each time the screen is built keeps a percent from an
            // earlier run from being used here until find-I or the wheel sets a new one.
            g.ActiveElementObj.controlParms.fPercentOutput = 0;
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        protected ModeEnum Mode
        {
            // Mode is stored on the view model, not on the screen, so these handlers and the view
            // model's visibility and tooltip getters always read the same value.
            get { return g.manualViewModel.Mode; }
            set { g.manualViewModel.Mode = value; }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public override void OnHelp()
        {
            // Help text is built in a fixed order: general text, one block for the current mode
            // (none if Mode matches no case), report help, then icon-bar help.
            string Help = Properties.Resources.ManualScreenHelp;
            switch (Mode)
            {
                case ModeEnum.MOMENT_PERCENT_OUT:
                    Help += Properties.Resources.ManualScreenMomentWheelHelp;
                    break;
                case ModeEnum.CONT_PERCENT_OUT:
                    Help += Properties.Resources.ManualScreenContWheelHelp;
                    break;
                case ModeEnum.MOMENT:
                    Help += Properties.Resources.ManualScreenMomentReqlHelp;
                    break;
                case ModeEnum.CONT:
                    Help += Properties.Resources.ManualScreenContReqIHelp;
                    break;
            }
            Help += Properties.Resources.ManualScreenReportHelp;

            Help += Properties.Resources.IconBarHelp;

            g.Help(Help);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected override void OnMouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e)
        {
            g.ClearFocus();
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnFindI(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reset before the running check, so even a press that is ignored during a run makes
            // the next momentary pulse show its popup again.
            m_bFirstTime = true;
            if (g.bIsRunning)
                return;
            g.ClearFocus();

            // Example: a request of 1500 A uses 0.3, while exactly 2000 A already takes the 0.7
            // branch.
            if (g.ActiveElementObj.controlParms.fRequestedCurrent < 2000)
            {
                g.ActiveElementObj.controlParms.fFindiConvCoeff = .3;           // Lower findi convergence coefficient for low current tap
            }
            else
            {
                g.ActiveElementObj.controlParms.fFindiConvCoeff = .7;           // Higher findi convergence coefficient for higher current
            }

            switch (Mode)
            {
                case ModeEnum.MOMENT:
                    // The CONT branch below reads and writes the same registry key, so a start
                    // percent saved in one mode becomes the start value of the other.
                    g.ActiveElementObj.controlParms.fPercentOutput = g.RegistryReadDouble(RegKey.MOM_PERCENT_OUT_START, 2);  //Read  Percent value from registrer IF exist else 2%
                    // The maximum is five times the request, capped at 40000 A. For example, 3000
                    // A gives 15000 A, while 10000 A gives 50000, which is cut to 40000.
                    g.ActiveElementObj.controlParms.fMaxCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent * 5.0;
                    if (g.ActiveElementObj.controlParms.fMaxCurrent > 40000.0)
                        g.ActiveElementObj.controlParms.fMaxCurrent = 40000.0;
                    g.ActiveElementObj.controlParms.ValidateStartPercent();
                    var dialog = new MomentaryPopup();                   // Apply dilalog for momentary
                    // If the popup is cancelled, nothing is saved or started. If it is accepted,
                    // fPercentOutput as it stands after the popup is stored for the next find-I.
                    if (dialog.ShowDialog() == true)
                    {
                        g.RegistryWriteDouble(RegKey.MOM_PERCENT_OUT_START, g.ActiveElementObj.controlParms.fPercentOutput);          //Write  Percent value in registrer
                        g.manualViewModel.bFoundCurrent = true;
                        g.Main.StartBackgroundMomentary(g.ActiveElementObj.controlParms);

                    }
                    break;

                case ModeEnum.CONT:
                    // Same key as in MOMENT; the 0.2 default applies only when the registry has no
                    // stored value.
                    g.ActiveElementObj.controlParms.fPercentOutput = g.RegistryReadDouble(RegKey.MOM_PERCENT_OUT_START, .2);//Read  Percent value from registrer IF exist else .2%
                    g.ActiveElementObj.controlParms.fMaxCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent * 5.0;
                    if (g.ActiveElementObj.controlParms.fMaxCurrent > 40000.0)
                        g.ActiveElementObj.controlParms.fMaxCurrent = 40000.0;
                    g.ActiveElementObj.controlParms.ValidateStartPercent();
                    var dialog1 = new ContinuousPlayPopup();                    // Apply dilalog for continuous
                    if (dialog1.ShowDialog() == true)
                    {
                        g.RegistryWriteDouble(RegKey.MOM_PERCENT_OUT_START, g.ActiveElementObj.controlParms.fPercentOutput);          //Write  Percent value in registrer
                        g.Main.StartBackgroundContinuous(g.ActiveElementObj.controlParms);
                        g.manualViewModel.bFoundCurrent = true;
                    }
                    break;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        protected bool IsContinuousMode()
        {
            // Same test as ManualViewModel.IsContinuousMode, so the screen and the view model
            // classify modes alike.
            return (Mode == ModeEnum.CONT_PERCENT_OUT ||
                     Mode == ModeEnum.CONT);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected bool IsPercentOutMode()
        {
            return (Mode == ModeEnum.CONT_PERCENT_OUT ||
                     Mode == ModeEnum.MOMENT_PERCENT_OUT);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected void BumpApplyPulse()
        {
            // Clears earlier measured data before each pulse, so the new reading is not mixed with
            // the last one.
            g.spiInterface.ClearData();

            // set meter range before apply pulse popup!!!
            if (IsPercentOutMode())
                g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;

            // Only the first MOMENT pulse after find-I asks for confirmation. Repeated bumps, and
            // any other mode, pulse at once with the current controlParms.
            if (Mode == ModeEnum.MOMENT && m_bFirstTime == true)
            {
                m_bFirstTime = false;
                // Timing pulse cycles are switched on only in this path; OnPlayPercent switches
                // them off.
                g.ActiveElementObj.controlParms.bUseTimingPulseCycles = true;
                var dialog = new PulsePercentOutPopup();   //Apply dilalog for momentary
                if (dialog.ShowDialog() == true)
                {
                    g.manualViewModel.bPulseApplied = true;
                    // The screen refreshes to show the applied state, and the meter range is taken
                    // from the settings just before Pulse, after the popup has closed.
                    Refresh();
                    g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;
                    g.Main.Pulse(g.ActiveElementObj.controlParms);
                }
                // Focus is cleared whether the popup was accepted or cancelled.
                g.ClearFocus();
            }
            else
            {
                g.Main.Pulse(g.ActiveElementObj.controlParms);//Directly apply again for seond time or continues mode
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnApplyAgain(object sender, System.Windows.RoutedEventArgs e)
        {
            if (g.bIsRunning)
                return;

            // Set before the mode check, so Add Report can appear even in continuous percent-out
            // mode, where this handler starts nothing.
            g.manualViewModel.bPulseApplied = true;
            if (g.IsSim)
            {
                // In simulation the reading is scaled alternately by 1.01 (count even) and 0.99
                // (count odd), so successive presses move it about one percent up and down.
                double noise = (sApplyAgainCount++ & 1) == 1 ? 0.99 : 1.01;
                g.spiInterface.MeasuredCurrent *= noise;
            }

            if (IsContinuousMode())
            {
                // Only requested-current continuous mode restarts output here, reusing the
                // existing percent and skipping find-I; continuous percent-out starts nothing.
                if (!IsPercentOutMode())
                {
                    // use existing percent out;
                    g.Main.StartBackgroundContinuousNoFindI(g.ActiveElementObj.controlParms);
                }
            }
            else
            {
                BumpApplyPulse();
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnIncrement(object sender, System.Windows.RoutedEventArgs e)
        {
            OnIncDec(true);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnIncDec(bool bBumpUp)
        {
            // While a run is in progress, only continuous modes accept a bump; a running momentary
            // pulse ignores the press.
            if (g.bIsRunning && !IsContinuousMode()) // continuous is always running
                return;

            double fIncrement = g.ActiveElementObj.controlParms.fPercentIncrement;
            if (g.bIsRunning)
            {
                // During a run the step goes to the interface as a live bump. Otherwise the stored
                // values are scaled and a new run is started.
                g.spiInterface.Bump(bBumpUp, fIncrement);
            }
            else
            {
                if (!bBumpUp)
                    fIncrement *= -1;

                // Example: a 2.0 % increment gives a factor of 1.02 up and 0.98 down. Both the
                // measured current and the percent output are scaled by it, and up then down
                // leaves 0.9996 of the start.
                double factor = 1.0 + (fIncrement / 100.0);
                g.spiInterface.MeasuredCurrent *= factor;
                g.ActiveElementObj.controlParms.fPercentOutput *= factor;

                // bump up if near limit
                if (g.OC_MeterRangeMax(g.ActiveElementObj.controlParms.MeterRange) * .9 < g.spiInterface.MeasuredCurrent)
                {
                    // Above 90 % of the current range's maximum, A400 steps to A4000 and A4000
                    // steps to A40000; A40000 is left as it is.
                    if (g.ActiveElementObj.controlParms.MeterRange == MeterRanges.A400)
                        g.ActiveElementObj.controlParms.MeterRange = MeterRanges.A4000;
                    else if (g.ActiveElementObj.controlParms.MeterRange == MeterRanges.A4000)
                        g.ActiveElementObj.controlParms.MeterRange = MeterRanges.A40000;
                }
                // Continuous modes restart percent-out output with the scaled percent. Momentary
                // modes go through BumpApplyPulse, so the first bump after find-I still shows its
                // popup.
                if (IsContinuousMode())
                {
                    g.Main.StartBackgroundContinuousPercentOut(g.ActiveElementObj.controlParms);
                }
                else
                {
                    BumpApplyPulse();
                }
            }

            // Refresh runs in both the running and idle paths so the new percent and current are
            // shown.
            Refresh();
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnDecrement(object sender, System.Windows.RoutedEventArgs e)
        {
            OnIncDec(false);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnSetIncrement(object sender, System.Windows.RoutedEventArgs e)
        {
            var np = new PelneRix.NumberPad();
            np.Description = Properties.Resources.IncrementSetPrompt;
            np.m_InitialValue = g.manualViewModel.IncrementStr;
            np.ShowDialog();

            // The value is written back only if the pad returns something other than its Discard
            // value; the IncrementStr setter then range-checks it to 0.1–50 %.
            if (np.ResultValue != np.Discard)
            {
                g.manualViewModel.IncrementStr = np.ResultValue;
                // The IncrementStr setter raises no change notification itself, so it is raised
                // here.
                g.manualViewModel.OnPropertyChanged("IncrementStr");
            }
        }
        //---------------------------------------------------------
        // Moment
        //---------------------------------------------------------
        private void OnSetRequestedI(object sender, System.Windows.RoutedEventArgs e)
        {
            if (g.bIsRunning)
                return;

            var np = new PelneRix.NumberPad();
            np.Description = Properties.Resources.CurrentPrompt;
            np.m_InitialValue = g.manualViewModel.CurrentStr;
            np.ShowDialog();

            if (np.ResultValue != np.Discard)
            {
                // The CurrentStr setter checks the value against 0–40000 A and, when that check
                // succeeds, clears the found-current state, so a new find-I is needed.
                g.manualViewModel.CurrentStr = np.ResultValue;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnPlayPercent(object sender, System.Windows.RoutedEventArgs e)
        {
            if (g.bIsRunning)
                return;
            g.spiInterface.ClearData();

            // Advanced mode and timing pulse cycles are switched off for play; a later first
            // MOMENT bump in BumpApplyPulse switches timing cycles back on.
            g.ActiveElementObj.controlParms.m_IsAdvanced = false;
            g.ActiveElementObj.controlParms.bUseTimingPulseCycles = false;

            if (IsPercentOutMode())
            {
                // A wheel at or below zero shows a message and starts nothing.
                if (PowerWheel.PercentOut <= 0)
                {
                    new PelneRix.MessageWindow(Properties.Resources.ZeroPowerWheelMsg, "30");
                    return;
                }

                //if low percent and low Meter Range, recomend higher meter range
                if (PowerWheel.PercentOut <= 5 && g.Settings.MeterRange == MeterRanges.A400)
                {
                    // If the operator accepts, only the saved setting changes to A4000; that range
                    // reaches controlParms only when the popup below is accepted.
                    if (PelneRix.mg.Message(Properties.Resources.TapRecomendation, true))
                    {
                        g.Settings.MeterRange = MeterRanges.A4000;
                    }

                }

                g.ActiveElementObj.controlParms.fPercentOutput = PowerWheel.PercentOut;
                // For example, a 50% wheel setting gives 24 × 0.5 = 12.0.
                g.spiInterface.fLastTap = g.NUM_TAPS * (PowerWheel.PercentOut / 100.0);
                



                //Folio4750 Bind meter range to max current
                if (Mode == ModeEnum.MOMENT_PERCENT_OUT)
                {
                    // DoubleTryParseStrip turns the meter range name into a number, and 1.2 times
                    // that becomes the maximum current; a range that parses to 4000 gives 4800 A.
                    var maxCurent =PelneRix.mg.DoubleTryParseStrip(g.Settings.MeterRange.ToString());
                    g.ActiveElementObj.controlParms.fMaxCurrent = maxCurent* 1.2;
                    var dialog = new PulsePercentOutPopup();   //Apply dilalog for momentary
                    if (dialog.ShowDialog() == true)
                    {
                        g.manualViewModel.bPulseApplied = true;
                        Refresh();
                        // The range is copied into controlParms only on accept, right before
                        // output starts.
                        g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;
                        g.Main.Pulse(g.ActiveElementObj.controlParms);
                    }
                }
                else
                {
                    //Folio4750 Bind meter range to max current
                    var maxCurent =PelneRix.mg.DoubleTryParseStrip( g.Settings.MeterRange.ToString());
                    // Same maximum-current rule as in the momentary branch above.
                    g.ActiveElementObj.controlParms.fMaxCurrent = maxCurent* 1.2;
                    var dialog = new ContinuousPercentOutPopup();   //Apply dilalog for Continuous
                    if (dialog.ShowDialog() == true)
                    {
                        g.manualViewModel.bPulseApplied = true;
                        Refresh();
                        g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;
                        g.Main.StartBackgroundContinuousPercentOut(g.ActiveElementObj.controlParms);
                    }
                }
            }
            else
            {
                // Requested-current modes go through find-I instead of using the wheel.
                OnFindI(sender, e);
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnMeterRange(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!g.bIsRunning)
            {
                var dialog = new PelneRix.Picker(g.Settings.RangeStrings.ToList(), 200.0);
                if (dialog.ShowDialog() == true)
                {
                    // Only the saved setting changes here; controlParms takes it when a
                    // percent-out run or a first momentary pulse starts.
                    g.Settings.MeterRangeStr = dialog.RetValStr;
                    g.manualViewModel.OnPropertyChanged("MeterRangeStr");
                }
            }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnModeToggle(object sender, System.Windows.RoutedEventArgs e)
        {
            if (g.bIsRunning)
                return;

            var dialog = new PelneRix.Picker(750.0);
            g.AddToPicker(dialog, Mode, 750);
            dialog.PickerFontSize = "35";
            dialog.PickerForeground = System.Windows.Media.Brushes.Maroon;
            dialog.PickerButtonHeight = "70";

            if (dialog.ShowDialog() == true)
            {
                // Changing mode clears both the found-current and pulse-applied flags, so
                // increment/decrement in requested-current modes and Add Report stay hidden until
                // a new find-I or pulse.
                Mode = (ModeEnum)dialog.RetVal;
                g.manualViewModel.bFoundCurrent = false;
                g.manualViewModel.bPulseApplied = false;
                Refresh();
                return;
            }
            return;
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnAddReport(object sender, System.Windows.RoutedEventArgs e)
        {
            // This starting value is replaced by the picker's result before it is used.
            var TestType = ManualTestType.AfPickup;

            var dialog = new PelneRix.Picker(350.0) { };
            g.AddToPicker(dialog, TestType, 350);

            if (dialog.ShowDialog() == true)
            {
                var r = new ManualRecordData();

                TestType = (ManualTestType)dialog.RetVal;
                switch (TestType)
                {
                    case ManualTestType.AfPickup:
                        r.m_IsTiming = false;
                        r.m_IsAsFound = true;
                        break;
                    case ManualTestType.AlPickup:
                        r.m_IsTiming = false;
                        r.m_IsAsFound = false;
                        break;
                    case ManualTestType.AfTiming:
                        r.m_IsTiming = true;
                        r.m_IsAsFound = true;
                        break;
                    case ManualTestType.AlTiming:
                        r.m_IsTiming = true;
                        r.m_IsAsFound = false;
                        break;
                }

                // The record takes the current and latch end time of the last run as they are when
                // the picker closes.
                r.m_Current = g.spiInterface.CurrentBasedOnTime;
                r.m_Time = g.spiInterface.LatchEndTime;

                // edit window
                var dialog1 = new ManualResultViewer();
                // The record is shown alone in a one-row collection for editing; it is added to
                // m_ManualRecords only if the viewer is accepted.
                var Manualrow = new ManualRecordsCollection();
                Manualrow.Add(r);
                dialog1.ManualRecord.RecordList.ItemsSource = Manualrow;
                dialog1.DataContext = Manualrow;

                if (dialog1.ShowDialog() == true)
                {
                    g.Data.m_ManualRecords.Add(r);
                    g.Data.m_ManualRecords.Refresh();

                    // if any comment at all, show the comment column
                    if (r.m_Comments != "")
                    {
                        r.m_bShowComments = true;
                    }
                    // Measured data is cleared only after a record has been saved.
                    g.spiInterface.ClearData();
                    g.SetToPowerDB();

                    Refresh();
                }
                // AutoSave runs whenever the test-type picker was accepted, even if the viewer was
                // then cancelled.
                g.AutoSave();
            }

            System.Windows.Input.Keyboard.ClearFocus();
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public override void OnTestDone()
        {
            // A run can step the meter range (see OnIncDec), so the range held by the interface's
            // controlParms at the end becomes the saved setting.
            g.Settings.MeterRange = g.spiInterface.controlParms.MeterRange;
            // In simulation a zero reading is replaced by 1999 A, which lets AddReportVis, hidden
            // for a zero current, show the report button.
            if (g.IsSim && g.spiInterface.MeasuredCurrent == 0.0)
                g.spiInterface.MeasuredCurrent = 1999.0;
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        private void OnErase(object sender, System.Windows.RoutedEventArgs e)
        {
            if (g.bIsRunning)
                return;
            g.spiInterface.ClearData();
            new PelneRix.MessageWindow(Properties.Resources.DataCleared, "30");
            Refresh();
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public override void FastRefresh(double I)
        {
            // Raises only the live readings and IncDecVisible, which changes with the running
            // state, instead of a full rebind.
            g.manualViewModel.OnPropertyChanged("TimeStr");
            g.manualViewModel.OnPropertyChanged("MeasuredCurrentStr");
            g.manualViewModel.OnPropertyChanged("Temperatures");
            g.manualViewModel.OnPropertyChanged("IncDecVisible");
            PowerWheel.Refresh();
            // A null name signals that all of the screen's own properties changed.
            OnPropertyChanged(null);
        }
        public override void TemperatureRefresh()
        {
            g.manualViewModel.OnPropertyChanged("Temperatures");
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public override void Refresh()
        {
            // Setting DataContext to null and back makes every binding read its value again; a
            // null-name notification then tells other listeners that all properties changed.
            var dc = DataContext;
            DataContext = null;
            DataContext = dc;
            g.manualViewModel.OnPropertyChanged(null);
            PowerWheel.Refresh();
        }
    }
}
