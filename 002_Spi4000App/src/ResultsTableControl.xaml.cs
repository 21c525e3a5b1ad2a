/*
 * Shows one test element's records as a results table and starts tests from its cells. Clicking a
 * cell's Label or Image runs OnPlay, which fills g.ActiveElementObj.controlParms, shows a
 * confirming popup and, on OK, starts a pulse, continuous run, smooth ramp or pulse ramp through
 * g.Main. SaveResults later writes the outcome into the test point picked by ActivePhase and
 * ActiveAfAl, so it depends on OnPlay having run first. The layout getters derive from the
 * breaker's neutral and as-found/as-left flags, and Refresh rebinds so they re-evaluate. OnOptions
 * and ClearData handle comments, clearing, the pickup row and page breaks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelneRix;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Syncfusion.Licensing;
using Microsoft.Win32;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for ResultsTableControl.xaml
    /// </summary>
    public partial class ResultsTableControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through OnPropertyChanged; the layout getters below read global breaker
        /// state and are brought up to date by the rebinding in Refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Collapsed when the breaker has no neutral; the same flag drives NeutralWidth,
        /// TotalColumns and the neutral entry offered by ClearData.
        /// </summary>
        public System.Windows.Visibility NeutralVisible
        {
            get
            {
                if (g.Data.BreakerInfo.m_bHasNeutral == false)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// A null name, the default, tells WPF bindings that every property of this object may have
        /// changed.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns a grid length string: "0" gives the neutral column no width, "2*" gives it two
        /// star shares.
        /// </summary>
        public static string NeutralWidth
        {
            get
            {
                if (g.Data.BreakerInfo.m_bHasNeutral == false)
                    return "0";
                return "2*";
            }
        }

        /// <summary>
        /// With neutral the table has 12 columns, without it 10; ColumnWidth divides the panel
        /// width by this count.
        /// </summary>
        public int TotalColumns
        {
            get 
            {
                if (g.Data.BreakerInfo.m_bHasNeutral == false)
                    return 10;  //10 columns
                return 12;    //12 Columns
            }
        }

        public int ColumnWidth
        {
            // Truncated to int from ResultsPanel.ActualWidth, which is 0 before layout, so every
            // width derived from it is 0 until the panel has been measured. Example: 1200 px with
            // neutral gives 1200 / 12 = 100.
            get { return (int)(this.ResultsPanel.ActualWidth / TotalColumns); }
        }

        public int ResultsWidth
        {
            // With as-found and as-left values each result takes one column, otherwise a single
            // result spans two; with ColumnWidth 100 that is 100 or 200.
            get 
            {
                if (g.Data.BreakerInfo.m_bHasAsFoundAsLeft)
                    return ColumnWidth; 
                return (ColumnWidth * 2);
            }
        }

        public int ResultsHeaderWidth
        {
            get
            {
                return (ColumnWidth * 2);
            }
        }

        public ResultsTableControl()
        {
            InitializeComponent();

            // m_TestElement is still null here, so this only re-sets the ItemsSource of SpiElement
            // until an element is passed to Refresh.
            Refresh();
        }

        /// <summary>
        /// Row height string: "0" hides the as-found/as-left row when the breaker lacks those
        /// values, "*" lets it fill the remaining space.
        /// </summary>
        public static string AfAlHeight
        {
            get
            {
                if (g.Data.BreakerInfo.m_bHasAsFoundAsLeft == false)
                    return "0";
                return "*";
            }

        }

        public System.Windows.Visibility IsOptionVisible
        {
            get { return g.ActiveElementObj.IsOptionVisible; }
        }


        public System.Windows.Visibility AsLeftVisible
        {
            get 
            {
                if (g.Data.BreakerInfo.m_bHasAsFoundAsLeft == false)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        public void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
        }

        /// <summary>
        /// Set by OnPlay from the clicked cell's Tag and used by SaveResults as indices into
        /// Phase[] and AfAl[] of g.ActiveTestRecord.
        /// </summary>
        public PHASE ActivePhase;
        public AFAL ActiveAfAl;

        /// <summary>
        /// Picks one of four runs: timing on a non-long-time element gives a pulse, timing on a
        /// long-time element a continuous run, a pickup needing a timed ramp a smooth ramp, and any
        /// other pickup a pulse ramp. Each run starts only if its popup returns true; cancelling
        /// leaves the changed parameters but starts nothing.
        /// </summary>
        public void OnPlay(object sender, RoutedEventArgs e)
        {
            // On the report screen clicking a cell does nothing.
            if (g.ActiveScreen == SCREENS.REPORT)
                return;

            g.ActiveElementObj.controlParms.fPercentOutput = 1; // Start PercentOutput at 1
            g.ActiveElementObj.controlParms.m_IsAdvanced = false;

            TestRecord TestObj = null;
            string PhaseAfAl = "";

            // The clicked Label or Image carries its TestRecord as DataContext and a phase/AfAl
            // code in Tag, which ParsePhaseAfAl splits into ActivePhase and ActiveAfAl.
            if (sender.GetType() == typeof(Label))
            {
                Label label = (Label)sender;
                TestObj = (TestRecord)label.DataContext;
                PhaseAfAl = label.Tag.ToString();
            }
            else if (sender.GetType() == typeof(Image))
            {
                Image img = (Image)sender;
                TestObj = (TestRecord)img.DataContext;
                PhaseAfAl = img.Tag.ToString();
            }

            g.ActiveTestRecord = TestObj;

            PhaseAfAlConverter.ParsePhaseAfAl(PhaseAfAl, out ActivePhase, out ActiveAfAl);


            //Determine FindaConverterCoeff
            if (g.ActiveElementObj.controlParms.fRequestedCurrent < 2000)
            {
                // Chosen from fRequestedCurrent as it stands on entry: 1999 lands here, while 2000
                // and above take 0.7.
                g.ActiveElementObj.controlParms.fFindiConvCoeff = 0.3;
            }
            else
            {
                g.ActiveElementObj.controlParms.fFindiConvCoeff = 0.7;
            }

            if (TestObj.IsTiming)
            {
                // Elements that are not long-time run a single pulse scaled from the pickup
                // result; long-time ones run continuously at the record's current.
                if(g.ActiveElementObj.IsLongTime() == false)
                {
                    // Records[0] is the pickup row; its PercentOut is the tap fraction stored by
                    // SaveResults and its fValue the pickup reading, or NaN when no trip was seen.
                    TestRecord pickupRecord = g.ActiveElementObj.Records[0];
                    TestPoint pickupTestPoint = pickupRecord.Phase[(int)ActivePhase].AfAl[(int)ActiveAfAl];
                    double PercentOut = pickupTestPoint.PercentOut;
                    double IMultiplier = TestObj.TimingIMultiplier;

                    //User can specifiy either percent or current for timings.
                    //Always prefer the current calc over percent input...
                    if ((TestObj.TimingIsPercent == false) && (pickupRecord.Current != 0))
                        IMultiplier = TestObj.Current / pickupRecord.Current;

                    // Without a pickup result (PercentOut not above 0, or fValue NaN) the user is
                    // told to run pickup first and nothing starts.
                    if ((PercentOut > 0.0) && (double.IsNaN(pickupTestPoint.fValue) == false))
                    {
                        PulsePercentOutPopup popup = new PulsePercentOutPopup();
                        // PercentOut is a fraction, so 0.2 with multiplier 4 gives 0.2 * 4 * 100 =
                        // 80 percent; 0.3 would give 120 and stop at the over-100 check below.
                        g.ActiveElementObj.controlParms.fPercentOutput = PercentOut * IMultiplier * 100;

                        // Example: 200 * 4 = 800 selects A4000 below and gives fMaxCurrent 1600;
                        // exactly 300 already selects A4000 since the tests are strict less-than.
                        double fCurrent = pickupTestPoint.fValue * IMultiplier;
                        //Determine the meter range to go into for the immediate test based on pickup current.
                        //400Amp for <300A, 4000amp for >300A to <3000A, 40000amp for >3000A
                        if (fCurrent < 300)
                        {
                            g.ActiveElementObj.controlParms.MeterRange = MeterRanges.A400;
                        }
                        else
                        {
                            if (fCurrent < 3000)
                            {
                                g.ActiveElementObj.controlParms.MeterRange = MeterRanges.A4000;
                            }
                            else
                            {
                                g.ActiveElementObj.controlParms.MeterRange = MeterRanges.A40000;
                            }
                        }
                        // Checked after the meter range is set, so a rejected request still leaves
                        // the new range and percent in controlParms.
                        if (g.ActiveElementObj.controlParms.fPercentOutput > 100)
                        {
                            g.Message(Spi4000App.Properties.Resources.Over100Percent);
                            return;
                        }
                        // Only with a positive Max: the number in MaxStr is scaled by 1.5, and the
                        // remaining text, trimmed, is passed as the unit to SetUnitAndConvert,
                        // whose result becomes fTimingPulseCycles.
                        if (TestObj.Max > 0)
                        {
                            double fCycles = mg.DoubleTryParseStrip(TestObj.MaxStr) * 1.5;
                            //Determine the units of the outputs.
                            string sUnits = mg.RemoveNumber(TestObj.MaxStr).Trim();                                
                            //This Inverts the values depending on what units are passed in...
                            g.ActiveElementObj.controlParms.fTimingPulseCycles = g.ActiveElementObj.controlParms.PulseCyclesInfoAlternate.SetUnitAndConvert(sUnits, fCycles);
                        }
                        g.ActiveElementObj.controlParms.fMaxCurrent = 40000;
                        g.ActiveTestRecord = TestObj;
                        // The limit that applies is twice the scaled pickup current, at most
                        // 40000.
                        g.ActiveElementObj.controlParms.fMaxCurrent = (fCurrent * 2);
                        if(g.ActiveElementObj.controlParms.fMaxCurrent > 40000)
                        {
                            g.ActiveElementObj.controlParms.fMaxCurrent = 40000;
                        }
                        bool? result = popup.ShowDialog();
                        if ((result == true))
                        {
                            // Parsed again after the dialog closes so ActivePhase and ActiveAfAl
                            // match the clicked cell when the run starts and SaveResults later
                            // reads them; every run branch does the same.
                            PhaseAfAlConverter.ParsePhaseAfAl(PhaseAfAl, out ActivePhase, out ActiveAfAl);

                            // In sim mode fRequestedCurrent is passed to g.UpdateSimPercentOut and
                            // g.UpdateSimCurrent is called before starting, as also before the
                            // continuous and smooth ramp runs.
                            if (g.IsSim == true)
                            {
                                g.UpdateSimPercentOut(g.ActiveElementObj.controlParms.fRequestedCurrent);
                                g.UpdateSimCurrent();
                            }
                            g.Main.Pulse(g.ActiveElementObj.controlParms);
                        }
                    }
                    else
                    {
                        //'Run Pickup first, then click the timing value to run the test.'
                        g.Message(Spi4000App.Properties.Resources.RunPickupFirstMsg);
                        return;
                    }
                }//End If Has LongTime Curve
                else
                {
                    ContinuousPlayPopup popup = new ContinuousPlayPopup();
                    // The limit is twice the record's current, capped at 40000, e.g. 25000 gives
                    // 50000 and is cut to 40000.
                    g.ActiveElementObj.controlParms.fRequestedCurrent = TestObj.Current;
                    g.ActiveElementObj.controlParms.fMaxCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent * 2;
                    if(g.ActiveElementObj.controlParms.fMaxCurrent < TestObj.Current)
                    {
                        g.ActiveElementObj.controlParms.fMaxCurrent = TestObj.Current * 2;
                    }
                    if(g.ActiveElementObj.controlParms.fMaxCurrent > 40000)
                    {
                        g.ActiveElementObj.controlParms.fMaxCurrent = 40000;
                    }
                    // Called after fRequestedCurrent and fMaxCurrent are set, as in each ramp
                    // branch, so it sees this record's values.
                    g.ActiveElementObj.controlParms.ValidateStartPercent();
                    g.ActiveTestRecord = TestObj;

                    bool? result = popup.ShowDialog();
                    if ((result == true))
                    {
                        PhaseAfAlConverter.ParsePhaseAfAl(PhaseAfAl, out ActivePhase, out ActiveAfAl);
                        if (g.IsSim == true)
                        {
                            g.UpdateSimPercentOut(g.ActiveElementObj.controlParms.fRequestedCurrent);
                            g.UpdateSimCurrent();
                        }
                        g.Main.StartBackgroundContinuous(g.ActiveElementObj.controlParms);
                    }
                }//End Else Has LongTime Curve
            }
            else
            {
                // A smooth ramp is used for long-time elements and for short-time or ground
                // elements whose pickup mode is not pulse; every other pickup uses the pulse ramp.
                bool NeedsTimed = false;
                if (g.ActiveElementObj.IsLongTime() == true)
                {
                    NeedsTimed = true;
                }

                if (true == g.ActiveElementObj.IsShortTime() || true == g.ActiveElementObj.IsGround())
                {
                    if (false == g.ActiveElementObj.m_PickupModeIsPulse)
                    {
                        NeedsTimed = true;
                    }
                }

                if (NeedsTimed)
                {
                    //Smooth Ramp.
                    RampSmoothPopup popup = new RampSmoothPopup();
                    // fRequestedCurrent holds Min while the dialog is open and is replaced on
                    // confirm by Min scaled by fStartCurrentPercent.
                    g.ActiveElementObj.controlParms.fRequestedCurrent = TestObj.Min;
                    // The limit is recomputed, then LatchCurrent called, only when
                    // HasCurrentChanged is true; otherwise the fMaxCurrent already in controlParms
                    // is kept.
                    if (TestObj.HasCurrentChanged())
                    {
                        g.ActiveElementObj.controlParms.fMaxCurrent = TestObj.Current * 2;
                        if(g.ActiveElementObj.controlParms.fMaxCurrent > 40000)
                        {
                            g.ActiveElementObj.controlParms.fMaxCurrent = 40000; //Make it max so we don't have to worry about max
                        }
                        TestObj.LatchCurrent(); // Latch current
                    }
                    g.ActiveElementObj.controlParms.ValidateStartPercent();
                    bool? result = popup.ShowDialog();

                    if (result == true)
                    {
                        PhaseAfAlConverter.ParsePhaseAfAl(PhaseAfAl, out ActivePhase, out ActiveAfAl);
                        g.ActiveTestRecord = TestObj;
                        
                        // Example: Min 500 with fStartCurrentPercent 80 gives 500 * 80 / 100 =
                        // 400.
                        g.ActiveElementObj.controlParms.fRequestedCurrent = (TestObj.Min * g.ActiveElementObj.controlParms.fStartCurrentPercent) / 100;

                        // Outside generic mode the ramp pulse is fixed at 1000 ms, replacing any
                        // earlier value.
                        if (g.IsGeneric() == false)
                        {
                            //Set to closer to min value.
                            g.ActiveElementObj.controlParms.fRampPulseMs = 1000;
                        }
                        if (g.IsSim == true)
                        {
                            g.UpdateSimPercentOut(g.ActiveElementObj.controlParms.fRequestedCurrent);
                            g.UpdateSimCurrent();
                        }

                        g.Main.StartSmoothRamp(g.ActiveElementObj.controlParms);
                    }
                }// end if smooth ramp.
                else
                {
                    //Pickup Limited Ramp...
                    RampPopup popup = new RampPopup();
                    g.ActiveElementObj.controlParms.fRequestedCurrent = TestObj.Min;
                    // Ground elements get four times the record's current as limit, all others
                    // twice.
                    if (true == g.ActiveElementObj.IsGround())
                    {
                        g.ActiveElementObj.controlParms.fMaxCurrent = TestObj.Current * 4;
                    }
                    else
                    {
                        g.ActiveElementObj.controlParms.fMaxCurrent = TestObj.Current * 2;
                    }
                    g.ActiveElementObj.controlParms.ValidateStartPercent();
                    // The ramp pulse is 1.2 times the record's minimum pickup pulse time, e.g. 50
                    // ms gives 60 ms; a result of 0 falls back to 100 ms.
                    g.ActiveElementObj.controlParms.fMinPulseTimeMs = TestObj.MinPickupPulseTime();
                    g.ActiveElementObj.controlParms.fRampPulseMs
                        = g.ActiveElementObj.controlParms.fMinPulseTimeMs * 1.2;
                    if (g.ActiveElementObj.controlParms.fRampPulseMs == 0)
                    {
                        g.ActiveElementObj.controlParms.fRampPulseMs = 100;
                    }
                    g.ActiveTestRecord = TestObj;
                    bool? result = popup.ShowDialog();

                    if (result == true)
                    {
                        PhaseAfAlConverter.ParsePhaseAfAl(PhaseAfAl, out ActivePhase, out ActiveAfAl);
                        g.ActiveElementObj.controlParms.fRequestedCurrent = (TestObj.Min * g.ActiveElementObj.controlParms.fStartCurrentPercent) / 100;

                        g.Main.StartBackgroundPulseRamp(g.ActiveElementObj.controlParms);
                    }
                } //End Ramp
            }//End Don't need timing.
        }


        /// <summary>
        /// Stores the last run's outcome into the test point of g.ActiveTestRecord chosen by
        /// ActivePhase and ActiveAfAl: current for pickups, test time for timings, NaN when no real
        /// or simulated trip was seen.
        /// </summary>
        public void SaveResults()
        {
            //Get the current from the front end
            //if negative then reverse phase... doesn't need to be done here.

            double Current = g.spiInterface.CurrentBasedOnTime;

            TestPoint testPt = g.ActiveTestRecord.Phase[(int)ActivePhase].AfAl[(int)ActiveAfAl];

            if(g.ActiveTestRecord.IsTiming == false)
            {
                // A zero time-based current falls back to MeasuredCurrent.
                if(Current == 0)
                {
                    Current = g.spiInterface.MeasuredCurrent;   //update cycle by cycle data
                }

                // In sim a zero tap becomes 1 so PercentOut is above 0, which OnPlay requires
                // before it will run a timing from this pickup.
                if((g.IsSim == true) && (g.spiInterface.fLastTap == 0))
                g.spiInterface.fLastTap = 1;

                // Stored as a fraction of g.NUM_TAPS; OnPlay multiplies it by 100 to get a
                // percent.
                testPt.PercentOut = g.spiInterface.fLastTap / g.NUM_TAPS;
            }

            //this is to get the max current for immediate timings.
            if (g.ActiveTestRecord.IsTiming == true)
            {
                Current = g.spiInterface.TestTime;	//what we really want is to save the test time, not max val
            }

            // With no trip from either source any value is overwritten with NaN, which OnPlay
            // treats as a missing pickup.
            if((g.spiInterface.bBreakerTrip == false) && (g.spiInterface.bSimBreakerTrip == false))
            {
                Current = double.NaN;
            }

            // NaN never equals 0, so this sim substitution only touches a tripped reading of
            // exactly 0.
            if((g.IsSim == true) && (Current == 0))
            {
                Current = 800;	//hack for sim breaker trip with zero value.
            }

            testPt.fValue = Current;
             
            g.SetToPowerDB(); //write to breaker dbase..

        }

        /// <summary>
        /// Passing null keeps the current element. DataContext and ItemsSource are cleared before
        /// being set again so WPF re-evaluates the bindings even when the same element is supplied.
        /// </summary>
        public void Refresh(TestElement TestElementIn = null)
        {
            if (TestElementIn != null)
                m_TestElement = TestElementIn;
            if (m_TestElement != null)
            {
                this.DataContext = null;
                this.DataContext = m_TestElement;
                this.SpiElement.ItemsSource = null;
                this.SpiElement.ItemsSource = m_TestElement.Records;
            }
            RefreshResultsTable();
        }

        public void RefreshResultsTable()
        {
            // Resetting to the same source through null makes the list regenerate its rows,
            // picking up changed record values or RowVisible.
            IEnumerable cachedSource = this.SpiElement.ItemsSource;
            this.SpiElement.ItemsSource = null;
            this.SpiElement.ItemsSource = cachedSource;
        }

        public System.Windows.Visibility CommentsVisible
        {
            get
            {
                // Collapsed when no element is bound; otherwise visible if comments exist, are
                // forced on, or the screen is not in report mode, so outside reports the box
                // always shows.
                System.Windows.Visibility bRet = System.Windows.Visibility.Collapsed;
                if (m_TestElement != null)
                {
                    if ((m_TestElement.Comments != "") || (m_TestElement.m_bForceCommentsVisible == true) || (g.InReport == false)) 
                    {
                        bRet = System.Windows.Visibility.Visible;
                    }
                }
                return bRet;
            }
        }

        public string Comments
        {
            get 
            {
                // Without an element the getter gives an empty string and the setter drops the
                // value.
                if (m_TestElement == null)
                    return "";
                return m_TestElement.Comments;
            }
            set
            {
                if (m_TestElement != null)
                {
                    m_TestElement.Comments = value;
                }
            }
        }

        /// <summary>
        /// Bound element; set through Refresh(element) and read by the comment properties and
        /// OnOptions.
        /// </summary>
        public TestElement m_TestElement;

        private void OnCheckClick(object sender, RoutedEventArgs e)
        {
            g.Main.Refresh(); //We don't really need to refresh here...
        }

        /// <summary>
        /// Per-control toggle that OnOptions flips and copies to Records[0].RowVisible; it also
        /// decides whether the menu offers Show or Hide Pickup.
        /// </summary>
        public bool HidePickup = false;
        private void OnOptions(object sender, RoutedEventArgs e)
        {
            // Choices are matched back by display text. Hide Comments is offered only when
            // comments are forced on and empty, Show Comments only when not forced, so forced
            // non-empty comments offer neither.
            List<string> OptionList = new List<string>();
            Button btn = (Button)sender;
            if (this.m_TestElement != null)
            {
                TestElement element = m_TestElement;
                if ((element.m_bForceCommentsVisible == true) && (element.Comments == ""))
                {
                    OptionList.Add(Spi4000App.Properties.Resources.Options_Hide_Comments);
                }
                if (element.m_bForceCommentsVisible == false)
                {
                    OptionList.Add(Spi4000App.Properties.Resources.Options_ShowComments);
                }
                OptionList.Add(Spi4000App.Properties.Resources.Options_ClearData);
                OptionList.Add((HidePickup ? Spi4000App.Properties.Resources.ShowPickup : Spi4000App.Properties.Resources.HidePickup));
                // The entry text comes from the current m_PageBreak; a null from ChangePageBreak
                // leaves m_PageBreak unchanged.
                string Pagebreak = mg.PageBreakString(element.m_PageBreak);
                OptionList.Add(Pagebreak);
                Picker picker = new Picker(OptionList, 400);
                bool? result = picker.ShowDialog();
                if (result == true)
                {
                    if (picker.RetValStr == Spi4000App.Properties.Resources.Options_ShowComments)
                    {
                        element.m_bForceCommentsVisible = true;
                    }
                    if (picker.RetValStr == Spi4000App.Properties.Resources.Options_Hide_Comments)
                    {
                        element.m_bForceCommentsVisible = false;
                    }
                    if (picker.RetValStr == Pagebreak)
                    {
                        element.m_PageBreak = mg.ChangePageBreak(element.m_PageBreak) ?? element.m_PageBreak;
                    }
                    if (picker.RetValStr == Spi4000App.Properties.Resources.Options_ClearData)
                    {
                        // ClearData opens its own picker and refreshes; g.Main.Refresh also runs
                        // again at the end of this block.
                        ClearData(element); g.Main.Refresh();
                    }
                    if (picker.RetValStr == Spi4000App.Properties.Resources.ShowPickup ||
                        picker.RetValStr == Spi4000App.Properties.Resources.HidePickup)
                    {
                        // Flips the flag and hides or shows Records[0], the pickup row.
                        HidePickup = (HidePickup == true ? false : true);
                        element.Records[0].RowVisible = (HidePickup == true ? Visibility.Collapsed : Visibility.Visible);
                    }
                    g.Main.Refresh();
                }
            }
        }

        /// <summary>
        /// Offers phases A, B, C, neutral only when the breaker has one, and Clear All; indices 0
        /// to 3 map to A, B, C and neutral. A null element means g.ActiveElementObj. Clear All
        /// clears index 3 even without a neutral. Cancelling clears and refreshes nothing.
        /// </summary>
        protected void ClearData(TestElement testElement = null)
        {
            List<string> OptionList = new List<string>();
            OptionList.Add(Spi4000App.Properties.Resources.PhaseALabel);
            OptionList.Add(Spi4000App.Properties.Resources.PhaseBLabel);
            OptionList.Add(Spi4000App.Properties.Resources.PhaseCLabel);
            if (g.Data.BreakerInfo.m_bHasNeutral == true)
            {
                OptionList.Add(Spi4000App.Properties.Resources.NeutralPhase);
            }
            OptionList.Add(Spi4000App.Properties.Resources.ClearAll);
            Picker picker = new Picker(OptionList, 200);
            if (testElement == null)
            {
                testElement = g.ActiveElementObj;
            }
            bool? result = picker.ShowDialog();
            if (result == true)
            {
                if (picker.RetValStr == Spi4000App.Properties.Resources.PhaseALabel)
                {
                    testElement.ClearPhaseData(0);
                }
                if (picker.RetValStr == Spi4000App.Properties.Resources.PhaseBLabel)
                {
                    testElement.ClearPhaseData(1);
                }
                if (picker.RetValStr == Spi4000App.Properties.Resources.PhaseCLabel)
                {
                    testElement.ClearPhaseData(2);
                }
                if (picker.RetValStr == Spi4000App.Properties.Resources.NeutralPhase)
                {
                    testElement.ClearPhaseData(3);
                }
                if (picker.RetValStr == Spi4000App.Properties.Resources.ClearAll)
                {
                    testElement.ClearPhaseData(0);
                    testElement.ClearPhaseData(1);
                    testElement.ClearPhaseData(2);
                    testElement.ClearPhaseData(3);
                }
                Refresh();
                g.Main.Refresh();
            }
        }
    }
}
