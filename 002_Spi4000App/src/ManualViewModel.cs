/*
 * Exposes the manual screen's state to the XAML bindings as strings, visibilities and flags
 * derived from Mode, the two found/applied flags and the live interface readings. Getters compute
 * from current values on each call, and many setters are empty, so the screen raises change
 * notifications itself through Refresh and FastRefresh. The two text properties that can be
 * written, CurrentStr and IncrementStr, range-check operator input and write it straight into the
 * active element's controlParms. A new requested current that passes the check also clears both
 * flags. Init sets the defaults: 2000 A requested, a 2.0 % increment and MOMENT mode.
 */
using System;
using System.Windows;          // Dispatcher
using System.Windows.Input;    // ICommand
using Spi4000App.Properties;
using static Spi4000App.g;

namespace Spi4000App
{
    //---------------------------------------------------------
    //---------------------------------------------------------
    public class ManualViewModel : ViewModelBase
    {
        public bool bFoundCurrent; //to apply pulse only after "find i/playpercent" and then pulse
        /// <summary>
        /// Set when a pulse or percent-out run is accepted; together with bFoundCurrent it gates
        /// AddReportVis. Both are cleared on a mode change or a new requested current.
        /// </summary>
        public bool bPulseApplied;
        //---------------------------------------------------------
        //---------------------------------------------------------
        public ModeEnum Mode { get; set; }
        /// <summary>
        /// Init writes into the active element's controlParms, so that object must exist before
        /// this view model is built.
        /// </summary>
        public ManualViewModel()
        {
            Init();
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public string IsRunning     // debug only
        {
            get { return g.bIsRunning.ToString(); }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected bool IsPercentOutMode()
        {
            // Same test as ManualScreen.IsPercentOutMode, so both sides agree on which modes are
            // driven by the wheel.
            return (Mode == ModeEnum.CONT_PERCENT_OUT || 
                     Mode == ModeEnum.MOMENT_PERCENT_OUT);
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        protected bool IsContinuousMode()
        {
            return (Mode == ModeEnum.CONT_PERCENT_OUT ||
                     Mode == ModeEnum.CONT);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string MeterRangeStr
        {
            // The screen raises this name after its meter range picker changes the saved range.
            get { return Properties.Resources.MeterRagnge + ": " + g.Settings.MeterRangeStr; }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility MeterRangeVisible
        {
            get
            {
                // The meter range is shown only in percent-out modes.
                if (IsPercentOutMode())
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public string Instruction
        {
            get
            {
                // Requested-current modes show the current instruction; percent-out modes show the
                // power wheel instruction.
                if (!IsPercentOutMode())
                    return Properties.Resources.RequestedCurrentInstruction;
                return Properties.Resources.PowerWheelInstruction;

            }
            set { }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public string InstructionRight
        {
            get
            {
                // An empty string leaves the right-hand text blank outside percent-out modes.
                if (!IsPercentOutMode())
                    return "";
                return Properties.Resources.PowerWheelInstructionRight;
            }
            set { }
        }


        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility PercentOutModeVis
        {
            get {
                // Visible only in requested-current modes, that is, when not in percent-out mode.
                if (!IsPercentOutMode())
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility AddReportVis
        {
            get {
                // Checked in order: no find-I and no pulse, zero current, or a run in progress
                // each hide the button. For example, a find-I with 0 A measured still hides it.
                if (!bFoundCurrent && !bPulseApplied) // can't record unless found I
                    return Visibility.Collapsed;
                if (g.spiInterface.MeasuredCurrent == 0)  // can't record zero current value
                    return Visibility.Collapsed;
                if (g.bIsRunning)                           // currently running a test
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility IncrementVisible
        {
            get
            {
                return Visibility.Visible;
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string ElementName
        {
            get
            {
                string msg = Properties.Resources.ManualTest;
                // A nonzero error code adds the interface's error message to the title.
                if (g.spiInterface.ErrorCode != 0)
                {
                    msg += "     ERROR:" + g.spiInterface.ErrorMsg;
                }
                return msg;
            }
        }

        //--------------------------------------------------------- Temperature
        //---------------------------------------------------------
        public string Temperatures
        {
            get
            {
                return Properties.Resources.TemperatureLbl +  ": " + g.spiInterface.MaxTemperatureStr;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public void Init()                                              // for comms errors
        {
            // 2000 A is the point at which OnFindI switches to the higher convergence coefficient
            // of 0.7.
            g.ActiveElementObj.controlParms.fRequestedCurrent = 2000;
            // Goes through the IncrementStr setter, so the value is range-checked into
            // fPercentIncrement.
            IncrementStr = 2.0.ToString();
            Mode = ModeEnum.MOMENT;
            bFoundCurrent = false;
            bPulseApplied = false;
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected void ResetFoundI()
        {
            // Called from CurrentStr when a new requested current passes the check: clears both
            // flags, sets the percent output to 0.5 and refreshes the main window.
            bFoundCurrent = false;
            bPulseApplied = false;
            g.ActiveElementObj.controlParms.fPercentOutput = .5;
            g.Main.Refresh();
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public string IncButtonTip
        {
            get {
                // Priority: the while-running tip first, then the continuous tip, else the
                // momentary tip.
                if (g.bIsRunning) return Properties.Resources.IncrementButtonTip_WhileTiming;
                if (IsContinuousMode())
                    return Properties.Resources.IncrementButtonTip_Cont;
                return Properties.Resources.IncrementButtonTip_Momentry;
            }
        }
        public string ApplyAgainTip
        {
            get
            {
                if (IsContinuousMode())
                    
                    return Properties.Resources.ApplyLastPulseAgainCont;
                return Properties.Resources.ApplyLastPulseAgain;
            }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string DecButtonTip 
        {
            get {
                if (g.bIsRunning) return Properties.Resources.DecButtonTip_WhileTiming;
                if (IsContinuousMode())
                    return Properties.Resources.DecButtonTip_Cont;
                return Properties.Resources.DecButtonTip_Momentary;
            }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public bool IsPowerWheelEnabled
        {
            get
            {
                return IsPercentOutMode();
            }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string PlayToolTip
        {
            get {
                // The resource key is built from the mode name; MOMENT gives
                // MAN_MODE_MOMENT_PLAY_TIP, so each ModeEnum value needs a matching resource.
                return g.ResourceStr("MAN_MODE_" + Mode.ToString() + "_PLAY_TIP");
            }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string ModeStr
        {
            get
            {
                return g.Str(Mode);
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string TimeStr
        {
            get
            {
                return g.spiInterface.TimeStr;
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string CurrentStr
        {
            // N0 formats with no decimals, so 2000 shows as "2,000 A" in cultures that group with
            // commas.
            get { return g.ActiveElementObj.controlParms.fRequestedCurrent.ToString("N0") + " A"; }
            set
            {
                if (g.ValidateValue(value, 0, 40000, ref g.ActiveElementObj.controlParms.fRequestedCurrent))
                    ResetFoundI();
            }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public void Refresh()
        {
            OnPropertyChanged(null);
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string MeasuredCurrentStr
        {
            get {
                double I = g.spiInterface.AcOrSacCurrent;
                I = g.spiInterface.CurrentBasedOnTime;

                // Readings of 1000 A and above show no decimals; smaller ones show one. For
                // example, 999.46 becomes "999.5 A" and 1234.4 becomes "1,234 A".
                string format = I >= 1000.0 ? "N0" : "N1";

                return Properties.Resources.Current + " = " + I.ToString(format) + " A";
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string InputVoltageStr
        {
            get {
                // F0 rounds the voltage to a whole number.
                return Properties.Resources.InputVoltage + " = " + g.spiInterface.InputVoltage.ToString("F0") + " V";
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility InputVoltageVisible
        {
            get { return g.Settings.IsShowInputVoltage ? Visibility.Visible : Visibility.Collapsed; }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string IncrementStr
        {
            // Shown with one decimal; the setter takes only 0.1 to 50.0 percent.
            get { return g.ActiveElementObj.controlParms.fPercentIncrement.ToString("F1") + " %"; }
            set { g.ValidateValue(value, .1, 50.0, ref g.ActiveElementObj.controlParms.fPercentIncrement); }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility PlayVisible
        {
            get {
                // Hidden, unlike Collapsed, keeps the button's layout space while a run is in
                // progress.
                if (g.bIsRunning)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
            set {}
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility PercentOutPlayVisible
        {
            get
            {
                // The percent-out play button needs both an idle state and a percent-out mode.
                if (g.bIsRunning || !IsPercentOutMode())
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
            set { }
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility PulseVisible
        {
            get
            {
                if (g.bIsRunning)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        protected bool IsContinuous()
        {
            return Mode == ModeEnum.CONT || Mode == ModeEnum.CONT_PERCENT_OUT;
        }

        //---------------------------------------------------------
        //---------------------------------------------------------
        public Visibility IncDecVisible
        {
            get {
                // While running: shown in CONT_PERCENT_OUT, and in CONT only when SpiMode equals
                // "TIMING". When idle: hidden in both continuous modes. Requested-current modes
                // also need bFoundCurrent, so idle MOMENT shows after find-I while idle CONT stays
                // hidden.
                bool bShow = true;
                if (g.bIsRunning)
                {
                    bShow = false;
                    if (Mode == ModeEnum.CONT_PERCENT_OUT)   //Folio feature change to always show during percentout
                    {
                        bShow = true;
                    }
                    else if (Mode == ModeEnum.CONT_PERCENT_OUT)
                    {
                        bShow = true;
                    }
                    else if (Mode == ModeEnum.CONT)
                    {
                        if (g.spiInterface.SpiMode.Equals("TIMING"))
                            bShow = true;
                    }
                }
                else // not running
                {
                    if (IsContinuous())
                        bShow = false;
                }

                //hide by default, until find I has be done.
                if (!IsPercentOutMode() && !bFoundCurrent)
                    bShow = false;
                
                if (!bShow)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
            set { }
        }
        //---------------------------------------------------------
        //---------------------------------------------------------
        public string RequestedIWidth
        {
            get {
                // Grid star width: the requested-current column takes a share outside percent-out
                // modes and zero width inside them.
                if (!IsPercentOutMode())
                    return "1*";
                return "0";
            }
        }
        public string IncrementWidth
        {
            get { return "1*"; }
        }

        public Visibility ApplyAgainVisible
        {
            get
            {
                if (g.bIsRunning)
                    return Visibility.Visible;
                if (IsPercentOutMode())
                    return Visibility.Visible;
                if (!bFoundCurrent)
                    return Visibility.Visible;
                return Visibility.Visible;
            }
            set { }
        }
    }
}
