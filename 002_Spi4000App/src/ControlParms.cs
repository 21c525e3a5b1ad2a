/*
 * Holds the pulse test settings as public double fields and exposes string properties that format
 * them for display and parse user text back. Range-checked setters go through g.ValidateValue with
 * a minimum and maximum; the others split the text with DoubleTryParseStrip for the number and
 * RemoveNumber for a unit kept in a UnitListClass. g.UseAlternatePulseTime(this) decides, in both
 * PulseCyclesInfo and PulseCyclesStr, whether pulse length uses fPulseCycles or
 * fTimingPulseCycles. Tap and PWM views are derived from fPercentOutput and g.NUM_TAPS, and their
 * empty setters make bound writes do nothing.
 */
using PelneRix;

namespace Spi4000App
{
    public class ControlParms : ViewModelBase
    {
        #region property
        /// <summary>
        /// Returns the unit list that matches whichever pulse length field PulseCyclesStr is
        /// currently using.
        /// </summary>
        public UnitListClass PulseCyclesInfo
        {
            get
            {
                if (g.UseAlternatePulseTime(this))
                {
                    return PulseCyclesInfoAlternate;
                }
                else
                {
                    return PulseCyclesInfoNormal;
                }
            }
        }

        public enum HardwareTestMode
        {
            TPWM, TTAP, TPULSE
        };

        public enum TRIPMODE
        {
            CURRENT_ACC, BI1_HIGH, BI1_LOW, BI2_HIGH, BI2_LOW,
            BI1_OPEN, BI1_CLOSED, BI2_OPEN, BI2_CLOSED
        };

        // Misc

        public double fRampPulseMs = 100;
        public double fStartCurrentPercent = 90;

        // Advanced:
        public double fPulseCycles = 8;
        public double fRestCycles = 8;
        public double fPretestSeconds = 2;
        public double fMaxSeconds = 30;

        // Current/time when pulse ends (even if CB hasn't tripped)
        public double fMaxCurrent = 40000; // Amps max, Trip current, no need to do long delay
        public double fRequestedCurrent = 60;
        public double fMaxTimeSeconds = 150;

        // Current/Pulse/Cy stuff
        public double fPercentOutput = 2.0;         // used for starting pulse. comes back new % used from last test

        public double fPercentIncrement = 1.0;  // add to percentage on every increment

        public double fConvergencePercent = 1.0;	// +-1% of requested current for good pulse
        public double fFindiConvCoeff = 0.7;	// convergence 0 to 1.0. Recommend .7 to 2x faster
        public double fMinPulseTimeMs = 1000;// 1 second diff between pulse and cycle rule 1
        public double fTimingPulseCycles = 8;

        public UnitListClass PretestSecsInfo { get; set; } = new UnitListClass("s:1:1/ms/cy|2:3000");
        public UnitListClass MaxTimeSecsInfo { get; set; } = new UnitListClass("s:1:1/ms/cy|.1:99000");
        public UnitListClass RampPulseMsUnitInfo { get; set; } = new UnitListClass(g.MsBasedUnits);
        public UnitListClass MaxCurrentInfo { get; set; } = new UnitListClass("kA/A|100:40000");
        public UnitListClass PulseCyclesInfoNormal { get; set; } = new UnitListClass(g.CycleBasedUnits + "|6:300");
        public UnitListClass PulseCyclesInfoAlternate { get; set; } = new UnitListClass(g.CycleBasedUnits + "|8:3000");
        public UnitListClass RestCyclesInfo { get; set; } = new UnitListClass(g.CycleBasedUnits + "|8:3000");
        #endregion

        public MeterRanges MeterRange = MeterRanges.A400;
        /// <summary>
        /// volatile, so every read sees the latest value written, even when another thread wrote
        /// it.
        /// </summary>
        public volatile ModeEnum Mode;
        public bool bUseTimingPulseCycles = false;
        public bool bUseDflOnTiming = false;
        public bool bFindiTripOk;
        public bool bBumped;
        public double fLatchRequestedCurrent;
        public int iWaitAfterMs;

        public HardwareTestMode hardwareTestMode;
        public bool LogMessages = false;
        public TRIPMODE tripmode = TRIPMODE.CURRENT_ACC;

        public bool m_IsAdvanced;
        /// <summary>
        /// IsAdvancedReadOnly, AdvancedColor and AdvancedButtonText are all derived from this flag;
        /// toggling raises no change notification here.
        /// </summary>
        public void ToggleAdvanced()
        {
            m_IsAdvanced = !m_IsAdvanced;
        }
        public bool IsAdvancedReadOnly
        {
            get
            {
                if (m_IsAdvanced)
                    return false;
                else
                    return true;
            }
        }
        public System.Windows.Media.Brush AdvancedColor
        {
            get
            {
                if (IsAdvancedReadOnly)
                    return System.Windows.Media.Brushes.LightGray;
                else
                    return System.Windows.Media.Brushes.White;
            }
        }
        public string AdvancedButtonText
        {
            get
            {
                if (!m_IsAdvanced)
                {
                    return Spi4000App.Properties.Resources.AdvancedButton + " >>";
                }
                else
                {
                    return Spi4000App.Properties.Resources.AdvancedButton + " <<";
                }
            }
        }

        /// <summary>
        /// Maps percent output onto the tap scale: fPercentOutput * g.NUM_TAPS / 100. The integer
        /// part is the tap and the fraction the PWM share; for example an fTap of 3.25 gives TapStr
        /// "3" and PwmStr "0.2500".
        /// </summary>
        private double fTap
        {
            get
            {
                return fPercentOutput * g.NUM_TAPS / 100.0;
            }
            set
            {
            }
        }
        public string TapStr
        {
            get
            {
                return ((int)fTap).ToString();
            }
            set
            {
            }
        }

        public string PwmStr
        {
            get
            {
                return (fTap - (int)fTap).ToString("F4");
            }
            set
            {
            }
        }

        /// <summary>
        /// When the requested current differs from the latched one, the start percentage is capped
        /// at 0.2. Example: latched 60, requested 80, output 2.0 becomes 0.2; if the two currents
        /// are equal or the output is already 0.2 or less, nothing changes.
        /// </summary>
        public void ValidateStartPercent()
        {
            if (fLatchRequestedCurrent != fRequestedCurrent && fPercentOutput > .2)
            {
                fPercentOutput = .2;
            }
        }

        public string TimeAxis
        {
            get
            {
                if (g.Settings.IsTimeCycles)
                {
                    return Spi4000App.Properties.Resources.TimeAxisCycles;
                }
                else
                {
                    return Spi4000App.Properties.Resources.TimeAxisSeconds;
                }
            }
            set
            {
            }
        }
        private int StartTap
        {
            get
            {
                return ((int)(fTap));
            }
            set
            {
            }
        }
        private double fStartPwm
        {
            get
            {
                return fTap - StartTap;
            }
            set
            {
            }
        }
        public string RequestedCurrentStr
        {
            get
            {
                return fRequestedCurrent.ToString("F1") + "A " + Spi4000App.Properties.Resources.RequestedCurrentLbl;
            }
            set
            {
            }
        }
        /// <summary>
        /// Getter and setter both ask g.UseAlternatePulseTime, so reads and writes always go to the
        /// same field; the setter stores the unit text from RemoveNumber and the number from
        /// DoubleTryParseStrip.
        /// </summary>
        public string PulseCyclesStr
        {
            get
            {
                double d = fPulseCycles;
                if (g.UseAlternatePulseTime(this))
                {
                    d = fTimingPulseCycles;
                }
                return d.ToString("F1");
            }
            set
            {
                string s = PelneRix.mg.RemoveNumber(value).Trim();
                if (g.UseAlternatePulseTime(this))
                {
                    PulseCyclesInfoAlternate.m_Unit = s;
                    fTimingPulseCycles = PelneRix.mg.DoubleTryParseStrip(value);
                }
                else
                {
                    PulseCyclesInfoNormal.m_Unit = s;
                    fPulseCycles = PelneRix.mg.DoubleTryParseStrip(value);
                }
            }
        }
        /// <summary>
        /// Passing an empty name raises a change for every property, so PulseTooShortWarnVis and
        /// related bindings update along with the ramp value.
        /// </summary>
        public string RampPulseMsStr
        {
            get
            {
                return fRampPulseMs.ToString();
            }
            set
            {
                RampPulseMsUnitInfo.m_Unit = PelneRix.mg.RemoveNumber(value).Trim();
                fRampPulseMs = PelneRix.mg.DoubleTryParseStrip(value);
                OnPropertyChanged("");
            }
        }
        /// <summary>
        /// With the defaults, a 100 ms ramp against a 1000 ms minimum is too short, so the warning
        /// shows; Hidden rather than Collapsed keeps its layout space.
        /// </summary>
        public bool IsPulseTooShort
        {
            get
            {
                return fRampPulseMs <= fMinPulseTimeMs;
            }
        }
        public System.Windows.Visibility PulseTooShortWarnVis
        {
            get
            {
                if (IsPulseTooShort) return System.Windows.Visibility.Visible;
                else return System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Shows the start current in amps: 60 A requested at 90 % gives "54".
        /// </summary>
        public string StartCurrentPercentLbl
        {
            get
            {
                return Spi4000App.Properties.Resources.PercentStart + " (" + (fRequestedCurrent * fStartCurrentPercent / 100).ToString("F0") + "A )";
            }
        }
        /// <summary>
        /// Accepts 60 to 120 percent; range checking and storing the value are left to
        /// g.ValidateValue.
        /// </summary>
        public string StartCurrentPercentStr
        {
            get
            {
                return fStartCurrentPercent.ToString("F1") + " %";
            }
            set
            {
                g.ValidateValue(value, 60, 120, ref fStartCurrentPercent, "N1");
            }
        }
        /// <summary>
        /// Accepts 0.1 to 10 percent per increment.
        /// </summary>
        public string PercentIncrementStr
        {
            get
            {
                return fPercentIncrement.ToString("F1") + " %";
            }
            set
            {
                g.ValidateValue(value, .1, 10, ref fPercentIncrement, "N1");
            }
        }
        public string RestCyclesStr
        {
            get
            {
                return fRestCycles.ToString("N1") + " " + RestCyclesInfo.m_Unit;
            }
            set
            {
                RestCyclesInfo.m_Unit = PelneRix.mg.RemoveNumber(value).Trim();
                fRestCycles = PelneRix.mg.DoubleTryParseStrip(value);
            }
        }
        public string StartPulsePercent
        {
            get
            {
                return string.Format(Spi4000App.Properties.Resources.StartAtPercentStr, fPercentOutput.ToString("F2"));
            }
            set
            {
            }
        }
        public string PretestSecondsStr
        {
            get
            {
                return fPretestSeconds.ToString() + " " + PretestSecsInfo.m_Unit;
            }
            set
            {
                fPretestSeconds = PelneRix.mg.DoubleTryParseStrip(value);
                PretestSecsInfo.m_Unit = PelneRix.mg.RemoveNumber(value);
            }
        }
        /// <summary>
        /// Accepts 0.1 to 100 percent; the setter passes format F1 while the getter shows two
        /// decimals.
        /// </summary>
        public string PercentOutputStr
        {
            get
            {
                return fPercentOutput.ToString("F2") + " %";
            }
            set
            {
                g.ValidateValue(value, .1, 100, ref fPercentOutput, "F1");
            }
        }
        /// <summary>
        /// The parsed number is stored as entered; the unit text is kept beside it and no unit
        /// conversion is done here.
        /// </summary>
        public string MaxCurrentStr
        {
            get
            {
                return fMaxCurrent.ToString("N0") + " " + MaxCurrentInfo.m_Unit;
            }
            set
            {
                fMaxCurrent = PelneRix.mg.DoubleTryParseStrip(value);
                MaxCurrentInfo.m_Unit = PelneRix.mg.RemoveNumber(value).Trim();
            }
        }
        /// <summary>
        /// Accepts a band of 0.1 to 10 percent around the requested current.
        /// </summary>
        public string AcceptableCurrentBandStr
        {
            get
            {
                return fConvergencePercent.ToString("F1") + " %";
            }
            set
            {
                g.ValidateValue(value, .1, 10, ref fConvergencePercent, "F1");
            }
        }
        /// <summary>
        /// Accepts a coefficient of 0.1 to 0.9.
        /// </summary>
        public string FindiConvergenceConstantStr
        {
            get
            {
                return fFindiConvCoeff.ToString("N1");
            }
            set
            {
                g.ValidateValue(value, .1, .9, ref fFindiConvCoeff, "N1");
            }
        }
        /// <summary>
        /// The number and the unit are stored separately, the unit from RemoveNumber; no conversion
        /// to seconds is done here.
        /// </summary>
        public string MaxTimeSecondsStr
        {
            get
            {
                return fMaxTimeSeconds.ToString() + " " + MaxTimeSecsInfo.m_Unit;
            }
            set
            {
                MaxTimeSecsInfo.m_Unit = PelneRix.mg.RemoveNumber(value);
                fMaxTimeSeconds = PelneRix.mg.DoubleTryParseStrip(value);
            }
        }
    }
}
