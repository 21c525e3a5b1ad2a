/*
 * Holds the per-record test data for one protection element (long time, short time, instantaneous,
 * ground fault, or any other type, which the constructor treats as manual) and exposes it as
 * bindable properties. Each TestRecord owns one AfAlTestPoint per phase, and each of those owns
 * two TestPoint values, one as-found and one as-left. Every value, limit and option lives in a
 * TagMapRecord tied to the shared g.m_TagMap under names built in the constructors. Limits are
 * either typed in (generic or manual records) or derived from the breaker's min/max curves and
 * pickup tolerances. The test current comes from the parent element's pickup current times a
 * stored multiplier, or is entered directly in amps. Pass/fail checks compare the measured time or
 * current against those limits inclusively, and ClearTags removes a record's tags, including its
 * test points' tags, from the shared map.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// One measured value for a single phase and one side (as-found or as-left). The number and its
    /// unit live in m_TestValue, so fValue, m_Unit and ValueStr all read and write that one tag
    /// rather than fields of their own.
    /// </summary>
    public class TestPoint
    {
        public double PercentOut;
        public bool bPass;
        public string m_Unit
        {
            set { m_TestValue.m_Unit = value; }
            get { return m_TestValue.m_Unit; }
        }
        /// <summary>
        /// The setter discards its input. The getter formats fValue with two decimals, so 1.234
        /// shows as "1.23".
        /// </summary>
        public string ValueStr {
            set { }
            get { return fValue.ToString("F2"); }
        }
        public double fValue
        {
            set { m_TestValue.m_dValue = value; }
            get { return m_TestValue.m_dValue; }
        }
        /// <summary>
        /// Created with the name "xx" against g.m_TagMap, from which ClearTags later removes it.
        /// The constructor renames it through Set only for the four known element types; any other
        /// type keeps "xx".
        /// </summary>
        protected TagMapRecord m_TestValue =
            new TagMapRecord("xx", g.m_TagMap, false, true, null)
            { m_NumDecimals = 4 };

        /// <summary>
        /// Builds the tag's three strings from the 1-based pole number, the record index and the
        /// side. For example, LONG_TIME, record 2, as-left, phase 0 gives "Long Time Trip Time#2",
        /// "Pole1LongTimeAsLeft_2" and "Pole1_2Al".
        /// </summary>
        public TestPoint(ELEMENTS ElementType, int iRecordNum, bool AsLeft, int iPhase)
        {
            string ct = (iPhase + 1).ToString();
            string rc = iRecordNum.ToString();
            string al = (AsLeft ? "AsLeft" : "AsFound");
            // Record 0 is the pickup and record 1 the first timing record. Only records 2 and up
            // add a suffix ("_n" on the second string, "#n" on the label), so record 1 uses the
            // unsuffixed names.
            string tbl = iRecordNum > 1 ? ("_" + rc) : "";
            string unit = iRecordNum > 1 ? ("#" + rc) : "";
            string Als = AsLeft ? "Al" : "";
            if (ElementType == ELEMENTS.LONG_TIME)
            {
                if (iRecordNum == 0)
                {
                    m_TestValue.Set("Long Time Pickup", "Pole" + ct + "LongTimeLTPU" + al, "Pole" + ct + "_1" + Als);
                }
                else
                {
                    m_TestValue.Set("Long Time Trip Time" + unit, "Pole" + ct + "LongTime" + al + tbl, "Pole" + ct + "_2" + Als);
                }
            }
            else if (ElementType == ELEMENTS.SHORT_TIME)
            {
                if (iRecordNum == 0)
                {
                    m_TestValue.Set("Short Time Pickup", "Pole" + ct + "ShortTimeSTPU" + al, "Pole" + ct + "_4" + Als);
                }
                else
                {
                    m_TestValue.Set("Short Time Trip Time" + unit, "Pole" + ct + "ShortTime" + al + tbl, "Pole" + ct + "_5" + Als);
                }
            }
            else if (ElementType == ELEMENTS.INSTANT)
            {
                if (iRecordNum == 0)
                {
                    m_TestValue.Set("Inst Pickup", "Pole" + ct + "InstIPU" + al, "Pole" + ct + "_7" + Als);
                }
                else
                {
                    m_TestValue.Set("Inst Trip Time" + unit, "Pole" + ct + "Inst" + al + tbl, "Pole" + ct + "_8" + Als);
                }
            }
            else if (ElementType == ELEMENTS.GROUND_FAULT)
            {
                if (iRecordNum == 0)
                {
                    m_TestValue.Set("Ground FaultPickup", "Pole" + ct + "GroundFaultGFPU" + al, "Pole" + ct + "_9" + Als);
                }
                else
                {
                    m_TestValue.Set("Ground Fault Trip Time" + unit, "Pole" + ct + "GroundFault" + al + tbl, "Pole" + ct + "_10" + Als);
                }
            }
        }
        public void ClearTags() { g.m_TagMap.Remove(this.m_TestValue); }
        /// <summary>
        /// Empty means exactly zero. A NaN value, which ValStr shows as no trip, compares unequal
        /// to 0 and so counts as not empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (this.m_TestValue.m_dValue != 0)
                return false;
            return true;
        }
    }
    /// <summary>
    /// Pairs the as-found and as-left points for one phase of one record.
    /// </summary>
    public class AfAlTestPoint
    {
        public System.Collections.ObjectModel.ObservableCollection<TestPoint> AfAl =
            new System.Collections.ObjectModel.ObservableCollection<TestPoint>();
        public AfAlTestPoint(ELEMENTS ElementType, int iRecordNum, int iPhase)
        {
            // i == 0 builds the as-found point and i == 1 the as-left point. TestRecord.Val,
            // PassFailColor and ValStr index this list by casting an AFAL value to int.
            for (int i = 0; i < 2; i++)
                AfAl.Add(new TestPoint(ElementType, iRecordNum, (i == 0)?false:true, iPhase));
        }
        public void ClearTags() { foreach (TestPoint tp in AfAl) tp.ClearTags(); }
        /// <summary>
        /// True only when both points are empty; the loop checks every point without stopping
        /// early.
        /// </summary>
        public bool IsEmpty()
        {
            bool isEmty = true;
            foreach (TestPoint tp in AfAl)
                if (!tp.IsEmpty())
                    isEmty = false;
            return isEmty;
        }
    }
    /// <summary>
    /// One row of an element's test sheet: the pickup test when Ndx is 0, otherwise timing test
    /// number Ndx. It holds the limits, test current and options as tags, plus one AfAlTestPoint
    /// per phase.
    /// </summary>
    public class TestRecord : ViewModelBase
    {
        /// <summary>
        /// Named "Comment" for the four standard element types. The manual branch of the
        /// constructor renames it per record index.
        /// </summary>
        protected TagMapRecord m_CommentsTag = new TagMapRecord("Comment", g.m_TagMap, false, true);
        public bool m_bShowComments;
        public string Comments
        {
            get { return m_CommentsTag.m_sValue; }
            set
            {
                m_CommentsTag.m_sValue = value;
                // Only clearing the text triggers a main-window refresh; other edits just store
                // the new value.
                if (value == "")
                    g.Main.Refresh();
            }
        }
        /// <summary>
        /// Grid star-width string: the neutral column takes "2*" when the breaker has a neutral and
        /// collapses to "0" otherwise.
        /// </summary>
        public static string NeutralWidth { get { return ((g.Data.BreakerInfo.m_bHasNeutral) ? "2*" : "0"); } }        
        public System.Windows.Visibility PhaseNVisible { get { return ((g.Data.BreakerInfo.m_bHasNeutral) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed); } }
        /// <summary>
        /// Requires both a neutral and as-found/as-left support.
        /// </summary>
        public System.Windows.Visibility PhaseNalVisible { get { return ((g.Data.BreakerInfo.m_bHasNeutral && g.Data.BreakerInfo.m_bHasAsFoundAsLeft) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed); } }
        public System.Windows.Visibility CommentsVisible { get {
            // Shown when comments are forced on, when any text exists, or whenever the view is not
            // the report. An empty comment is hidden only inside the report.
            if (m_bShowComments || Comments.Length > 0 || !g.InReport)
                return System.Windows.Visibility.Visible;
            return System.Windows.Visibility.Collapsed; } }

        /// <summary>
        /// Zeroes both the as-found and as-left values of one phase, which makes that phase's
        /// AfAlTestPoint.IsEmpty return true. PhaseNdx here is the parameter, not the field of the
        /// same name.
        /// </summary>
        public void ClearPhaseData(int PhaseNdx)
        {
            foreach (TestPoint tp in Phase[PhaseNdx].AfAl)
                tp.fValue = 0;
        }
        public System.Windows.Visibility OptionsVisible
        {
            get
            {
                // Options appear only in the report view, and are hidden again while the report is
                // being printed.
                if (!g.InReport || mg.m_bPrintingReport) return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// True only if every phase has both values at zero.
        /// </summary>
        public bool IsEmpty ()
        {
            bool isEmty = true;
            foreach (AfAlTestPoint tp in Phase)
                if (!tp.IsEmpty())
                    isEmty = false;
            return isEmty;
        }
        public string AsLeftWidth { get { return ((g.Data.BreakerInfo.m_bHasAsFoundAsLeft) ? "1*" : "0"); } }
        public System.Windows.Visibility AsLeftVisible { get { return ((g.Data.BreakerInfo.m_bHasAsFoundAsLeft) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed); } }
        /// <summary>
        /// Chooses between the AsFound and AsLeft texts in AsFoundAsLeftStr.
        /// </summary>
        public bool IsAsFound = true;
        protected TestElement m_Parent;
        protected TagMapRecord m_TestNameTag = new TagMapRecord("TestName", g.m_TagMap, true, true);
        protected TagMapRecord m_ManualCurrentTag = new TagMapRecord("ManCurrent", g.m_TagMap, true, true);
        protected TagMapRecord m_CurrentTag = new TagMapRecord("Current", g.m_TagMap, false, true);
        protected TagMapRecord m_MinTag = new TagMapRecord("Min", g.m_TagMap, true, true) { m_NumDecimals = 4 };
        protected TagMapRecord m_MaxTag = new TagMapRecord("Max", g.m_TagMap, true, true) { m_NumDecimals = 4 };
        protected TagMapRecord m_MultiplePercentTag = new TagMapRecord("Multiple%", g.m_TagMap, true, true);
        protected TagMapRecord m_RangeTag = new TagMapRecord("Range", g.m_TagMap, true, true);
        /// <summary>
        /// Its reset value "Visible" matches RowVisible's default reading.
        /// </summary>
        protected TagMapRecord m_RowVisibleTag = new TagMapRecord("RecordVisible", g.m_TagMap, true, true) { m_ResetValue = "Visible" };
        protected TagMapRecord m_OverRideRowVisibleTag = new TagMapRecord("OverRideRecordVisible", g.m_TagMap, true, true);
        /// <summary>
        /// With reset value "0", TimingIsPercent reads true after a reset.
        /// </summary>
        protected TagMapRecord m_TimingModeTag = new TagMapRecord("TimingTestMode", g.m_TagMap, true, true) { m_ResetValue = "0", m_MapToString = "%|A" };
        /// <summary>
        /// Snapshot of Current taken by LatchCurrent and compared by HasCurrentChanged.
        /// </summary>
        protected double m_LatchedCurrent;
        /// <summary>
        /// Measured trip time, judged instead of the current when IsTiming is set.
        /// </summary>
        public double Time;
        public System.Collections.ObjectModel.ObservableCollection<AfAlTestPoint> Phase =
            new System.Collections.ObjectModel.ObservableCollection<AfAlTestPoint>();
        /// <summary>
        /// Used only to pick the phase label text.
        /// </summary>
        public int PhaseNdx;
        public bool IsTiming;
        public int Ndx;
        public string _pfs = "";
        /// <summary>
        /// Backing store for TestStr.
        /// </summary>
        protected string _s = "";
        /// <summary>
        /// Last result of the PassFailEnum getter, which recomputes and overwrites it on every
        /// read.
        /// </summary>
        protected PFE _PfeEnum = PFE.Fail;

        /// <summary>
        /// Sets the default timing multiplier, builds the per-phase points, then names the limit
        /// tags by element type and record index. Pickup records (ndx 0) name only min, max and
        /// range, plus current for instantaneous; timing records also name the multiple, current
        /// and timing-mode tags.
        /// </summary>
        public TestRecord(bool isTiming, int ndx, TestElement parent)
        {
            // Only indices above 1 get a suffix, e.g. ndx 3 gives "_3"; ndx 0 and 1 share the
            // plain names.
            string unit = (ndx > 1) ? ("_" + ndx.ToString()) : "";
            m_Parent = parent;
            // Writes the multiplier into m_MultiplePercentTag as a percent, e.g. 3 becomes 300 for
            // long time. Ground-fault timing records get no default here; if their multiplier is
            // below 1 when Current is read, it is replaced by 1.5.
            if (parent.IsLongTime() && isTiming)
                this.TimingIMultiplier = 3;
            else if (parent.IsInst() && isTiming)
                this.TimingIMultiplier = 1.1;
            else if (parent.IsShortTime() && isTiming)
                this.TimingIMultiplier = 1.5;
            Ndx = ndx;
            this.IsTiming = isTiming;
            // Creates g.NUM_PHASES phase entries, each with its own as-found/as-left pair
            // registered under this record's index.
            for (int iPhase = 0; iPhase < g.NUM_PHASES; iPhase++)
                Phase.Add(new AfAlTestPoint(parent.ElementType, ndx, iPhase));
            if (parent.ElementType == ELEMENTS.SHORT_TIME)
            {
                if (ndx == 0) // ST PU
                {
                    m_MinTag.Set("Short Time Min Pickup", "STMINPU", "STMINPU");
                    m_MaxTag.Set("Short Time Max Pickup", "STMAXPU", "STMAXPU");
                    m_RangeTag.Set("Short Time Pickup Range", "StPuRange", "Range_4");
                }
                else
                {
                    m_MinTag.Set("Short Time Min Time" + unit, "AlShrtMinTime" + unit, "STMIN" + unit);
                    m_MaxTag.Set("Short Time Max Time" + unit, "AlShrtMaxTime" + unit, "STMAX" + unit);
                    m_MultiplePercentTag.Set("Short Time Multiple%", "AlShrtIrMult", "STCR");
                    m_CurrentTag.Set("Short Time Current", "AlShrtTestAmps", "Text2");
                    m_RangeTag.Set("Short Time Timing Range", "StTimRange", "Range_5");
                    m_TimingModeTag.Set("Short Time Test Mode" + unit, "StTimeTestMode" + unit, "Drop2");
                }
                this.OnPropertyChanged("PassFailEnum");
            }
            else if (parent.ElementType == ELEMENTS.LONG_TIME)
            {
                if (ndx == 0)// LT PU
                {
                    m_MinTag.Set("Long Time Min Pickup", "LTMINPU", "LTMINPU");
                    m_MaxTag.Set("Long Time Max Pickup", "LTMAXPU", "LTMAXPU");
                    m_RangeTag.Set("Long Time Pickup Range", "LtPuRange", "Range_2");
                }
                else
                {
                    m_MinTag.Set("Long Time Min Time" + unit, "AlLongMinTime" + unit, "LTMIN" + unit);
                    m_MaxTag.Set("Long Time Max Time" + unit, "AlLongMaxTime" + unit, "LTMAX" + unit);
                    m_MultiplePercentTag.Set("Long Time Multiple%", "AlLongIrMult", "LTCR");
                    m_CurrentTag.Set("Long Time Current", "AlLongTestAmps", "Text6");
                    m_RangeTag.Set("Long Time Timing Range", "LtTimRange", "Range_3");
                    m_TimingModeTag.Set("Long Time Test Mode" + unit, "LtTimeTestMode" + unit, "Drop1");
                }
            }
            else if (parent.ElementType == ELEMENTS.INSTANT)
            {
                if (ndx == 0)//Inst PU
                {
                    m_MinTag.Set("Inst. Min Pickup", "INSTMINPU", "INSTMINPU");
                    m_MaxTag.Set("Inst. Max Pickup", "INSTMAXPU", "INSTMAXPU");
                    m_CurrentTag.Set("Inst Pickup", "InstCurrent", "");
                    m_RangeTag.Set("Inst. Time Pickup Range", "InstPuRange", "Range_6");
                }
                else
                {
                    m_MinTag.Set("Inst. Min Time" + unit, "AlInstMinTime" + unit, "INMIN" + unit);
                    m_MaxTag.Set("Inst. Max Time" + unit, "AlInstMaxTime" + unit, "INMAX" + unit);
                    m_MultiplePercentTag.Set("Inst. Multiple%", "AlInstIrMult", "INCR");
                    m_CurrentTag.Set("Inst. Current", "AlInstTestAmps", "");
                    m_RangeTag.Set("Inst. Time Timing Range", "InsttimRange", "");
                    m_TimingModeTag.Set("Inst. Time Test Mode", "InstTimeTestMode", "");
                }
            }
            else if (parent.ElementType == ELEMENTS.GROUND_FAULT)
            {
                if (ndx == 0) //GF pickup
                {
                    m_MinTag.Set("Ground Min Pickup", "GrndMINPU", "GFMINPU");
                    m_MaxTag.Set("Ground Max Pickup", "GrndMAXPU", "GFMAXPU");
                    m_RangeTag.Set("Ground Pickup Range", "GndPuRange", "Range_7");
                }
                else
                {
                    m_MinTag.Set("Grnd. Min Time" + unit, "AlGrndMinTime" + unit, "GFMIN" + unit);
                    m_MaxTag.Set("Grnd. Max Time" + unit, "AlGrndMaxTime" + unit, "GFMAX" + unit);
                    m_MultiplePercentTag.Set("Grnd. Multiple%", "AlGrndIrMult", "GFCR");
                    m_CurrentTag.Set("Grnd. Current", "AlGrndTestAmps", "Text7");
                    m_RangeTag.Set("Ground Timing Range", "GndTimRange", "Range_8");
                    m_TimingModeTag.Set("Ground Time Test Mode", "GndTimeTestMode", "Drop5");
                }
            }
            else//Manual
            {
                // The else branch covers every element type other than the four above, and gives
                // the manual record per-index tag names for comment, test name, limits and
                // multiple.
                m_CommentsTag.Set("ManualComment" + unit, "", "");
                m_TestNameTag.Set("ManualTestName" + unit, "", "");
                m_MinTag.Set("ManualMin" + unit, "", "");
                m_MaxTag.Set("ManualMax" + unit, "", "");
                m_MultiplePercentTag.Set("ManualPer" + unit, "", "");
                m_ManualCurrentTag.Set("Grnd. Current", "XX", "Text6");
                m_Parent.IsManual();
            }
        }
        /// <summary>
        /// Stored as "1" for amps and "0" for percent. Any stored text other than "1", including ""
        /// and the reset value "0", reads as percent.
        /// </summary>
        public bool TimingIsPercent
        {
            set { m_TimingModeTag.m_sValue = ((value) ? "0" : "1"); }
            get { return ((m_TimingModeTag.m_sValue == "1") ? false : true); }
        }
        /// <summary>
        /// True for a timing record whose current is entered in amps rather than derived from a
        /// multiplier.
        /// </summary>
        public bool RecordIsTimingInAmps() { return IsTiming && TimingIsPercent == false; }
        /// <summary>
        /// Shown only for timing records outside the report and its printing. The setter ignores
        /// its value.
        /// </summary>
        public System.Windows.Visibility VisRecordIsTiming { get { return ((!IsTiming || g.InReport || mg.m_bPrintingReport) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible); } set { } }
        /// <summary>
        /// Any stored text other than "Collapsed" reads as Visible. Setting Hidden is stored as
        /// "Visible".
        /// </summary>
        public System.Windows.Visibility RowVisible { get { return ((m_RowVisibleTag.m_sValue == "Collapsed") ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible); } set { m_RowVisibleTag.m_sValue = ((value == System.Windows.Visibility.Collapsed) ? "Collapsed" : "Visible"); } }
        /// <summary>
        /// Only the exact text "true" reads as true.
        /// </summary>
        public bool OverRideRowVisible { get { return (m_OverRideRowVisibleTag.m_sValue == "true") ? true : false; } set { m_OverRideRowVisibleTag.m_sValue = (value ? "true" : "false"); } }
        /// <summary>
        /// Reading Current here can itself update the current and multiplier tags, as described on
        /// Current.
        /// </summary>
        public bool HasCurrentChanged() { return m_LatchedCurrent != Current; }
        public void LatchCurrent() { m_LatchedCurrent = Current; }

        public string Range
        { 
            set { m_RangeTag.m_sValue = value; }
            get { return m_RangeTag.m_sValue;}
        }
        public double ManualCurrent 
        {
            set
            { m_ManualCurrentTag.m_dValue = value; }
            get
            { return m_ManualCurrentTag.m_dValue; }
        }
        /// <summary>
        /// Pickup records return the parent's pickup current. Timing records in percent mode
        /// recompute and store the current on every read. Timing records in amps mode return
        /// whatever was last stored in m_CurrentTag.
        /// </summary>
        public double Current
        {
            get
            {
                m_Parent.IsGround();
                if (IsTiming)
                {
                    if (TimingIsPercent)
                    {
                        // For example, pickup 100 A with multiplier 3 stores 300 A.
                        m_CurrentTag.m_dValue = m_Parent.PickupCurrent * TimingIMultiplier;
                        // An unset or too-low multiplier (e.g. 0) is forced to 1.5 and the current
                        // is recomputed, giving 150 A in the example above. This getter therefore
                        // also writes the multiple tag.
                        if (TimingIMultiplier < 1)
                        {
                            TimingIMultiplier = 1.5;
                            m_CurrentTag.m_dValue = m_Parent.PickupCurrent * TimingIMultiplier;
                        }
                    }
                    return m_CurrentTag.m_dValue;
                }
                else
                    return m_Parent.PickupCurrent;
            }
        }
        public string UnitsOptions
        {
            get
            {
                if (!IsTiming)
                    return "A/kA";
                return "s/ms/cy";
            }
        }
        /// <summary>
        /// Limits are editable only in generic mode; this and MinMaxBackground both follow
        /// CanEditMinMax.
        /// </summary>
        public bool MinMaxReadOnly
        {
            get
            {
                if (CanEditMinMax())
                    return false;
                return true;
            }
        }
        public bool CanEditMinMax() { return g.IsGeneric(); }
        public string MinMaxBackground
        {
            get
            {
                if (CanEditMinMax())
                    return "White";
                return "LightGray";
            }
        }
        /// <summary>
        /// The tag stores a percent: 150 in the tag reads as 1.5, and setting 3 stores 300. In amps
        /// mode CurrentStr writes amps into the same tag, so the value read here is then that amps
        /// value divided by 100.
        /// </summary>
        public double TimingIMultiplier
        {
            get { return m_MultiplePercentTag.m_dValue / 100; }
            set { m_MultiplePercentTag.m_dValue = value * 100; }
        }
        /// <summary>
        /// The setter stores the typed value and refreshes the range text and pass/fail. The getter
        /// goes through GetMinOrMax, so outside generic or manual mode it returns the curve value,
        /// not what was set.
        /// </summary>
        public double Min
        {
            get { return GetMinOrMax(false); }
            set { m_MinTag.m_dValue = value; UpdateRange(); }
        }
        public double Max
        {
            get { return GetMinOrMax(true); }
            set { m_MaxTag.m_dValue = value; UpdateRange(); }
        }
        public string PhaseLblStr
        {
            get { return g.PhaseStr(PhaseNdx); }
        }
        public string TestStr
        {
            get { return this._s; }
            set { this._s = value; OnPropertyChanged("TestStr"); }
        }
        /// <summary>
        /// Gives an empty string when both limits are 0; otherwise the check is inclusive at both
        /// ends. Unlike PassFailEnum, manual records are judged on Current here.
        /// </summary>
        public string PassFailStr
        {
            get
            {
                double dVal = (IsTiming) ? Time : Current;
                if (Min == 0.0 && Max == 0.0)
                    return "";
                if (dVal >= Min && dVal <= Max)
                    return Properties.Resources.Pass;
                return Properties.Resources.Fail;
            }
        }

        public PFE PassFailEnum
        {
            get
            {
                PFE pfe = PFE.Blank;
                double dCurrent = (this.m_Parent.IsManual()) ? ManualCurrent : Current;
                double dVal = (IsTiming) ? Time : dCurrent;

                // When both limits are 0 the result stays Blank. Manual records judge
                // ManualCurrent instead of the derived current.
                if (Min != 0.0 || Max != 0.0)
                {
                    if (dVal >= Min && dVal <= Max)
                        pfe = PFE.Pass;
                    else
                        pfe = PFE.Fail;
                }
                // The getter overwrites any value set through the setter, so the setter's value
                // lasts only until the next read.
                _PfeEnum = pfe;
                return _PfeEnum;
            }
            set { this._PfeEnum = value; }
        }
        protected void UpdatePassFail() { OnPropertyChanged("PassFailEnum"); }
        /// <summary>
        /// Keeps the timing multiplier strictly between 1 and the element's upper current limit
        /// divided by pickup current. When it falls outside, it is reset to 1.5, or to the midpoint
        /// of that span if 1.5 would reach it.
        /// </summary>
        public void ValidateAndFixMult()
        {
            double dMin, dMax;
            double dMinX = 1.0;
            this.GetMinMaxCurrent(out dMin, out dMax);
            double dPickupAmps = m_Parent.BaseI;
            // For example, a max current of 600 A with pickup 100 A gives 6x and a midpoint of
            // 3.5. A multiplier of 8 becomes 1.5, while a 1.8x limit gives a midpoint of 1.4,
            // which is used instead.
            double dMaxX = dMax / m_Parent.PickupCurrent;
            if (this.TimingIMultiplier <= dMinX || this.TimingIMultiplier >= dMaxX)
            {
                double dMid = (dMinX + dMaxX) / 2.0;
                this.TimingIMultiplier = dMinX * 1.5;
                if (this.TimingIMultiplier >= dMid) this.TimingIMultiplier = dMid;
            }
        }
        /// <summary>
        /// Blank while both limits are zero; otherwise the formatted minimum with its unit.
        /// </summary>
        public string MinStr
        {
            get
            {
                if (Min == 0.0 && Max == 0.0)
                {
                    return "";
                }
                return GetMinOrMaxStr(false);
            }
            // Parses the text and its unit into the min tag, then rebuilds the range and refreshes
            // the main window. MaxStr does the same for the max tag.
            set
            {
                string Unit = "";
                m_MinTag.m_dValue = g.ParseWithUnit(value, out Unit);
                m_MinTag.m_Unit = Unit;
                UpdateRange();
                g.Main.Refresh();
            }
        }
        public string MaxStr
        {
            get
            {
                if (Min == 0.0 && Max == 0.0)
                {
                    return "";
                }
                return GetMinOrMaxStr(true);
            }
            set
            {
                string Unit = "";
                m_MaxTag.m_dValue = g.ParseWithUnit(value, out Unit);
                m_MaxTag.m_Unit = Unit;
                UpdateRange();
                g.Main.Refresh();
            }
        }
        /// <summary>
        /// Rebuilds the range text as "min - max" and raises PassFailEnum. With both limits at
        /// zero, MinStr and MaxStr are empty and the range becomes " - ".
        /// </summary>
        public void UpdateRange()
        {
            m_RangeTag.m_sValue = MinStr + " - " + MaxStr;
            UpdatePassFail();
        }
        public string TestTypeStr
        {
            get
            {
                if (!IsTiming)
                {
                    return Properties.Resources.Pickup;
                }
                return Properties.Resources.Timing;
            }
        }
        public string AsFoundAsLeftStr
        {
            get
            {
                if (!IsAsFound)
                    return Properties.Resources.AsLeft;
                return Properties.Resources.AsFound;
            }
        }
        /// <summary>
        /// Current is editable only in amps mode, and the multiple only in percent mode, so a
        /// timing record has exactly one of them editable. Pickup records have neither. The setters
        /// here ignore their values.
        /// </summary>
        public bool CurrentIsReadOnly
        {
            get { return (RecordIsTimingInAmps()) ? false : true; }
            set { }
        }
        public string CurrentBackground
        {
            get { return (RecordIsTimingInAmps()) ? "White" : "LightGray"; }
            set { }
        }
        public string MultBackground
        {
            get { return (IsTiming && TimingIsPercent) ? "White" : "LightGray"; }
            set { }
        }
        public bool MultIsReadOnly
        {
            get
            {
                if (IsTiming && TimingIsPercent)
                    return false;
                return true;
            }
            set { }
        }

        /// <summary>
        /// Converts the multiples from GetMinMaxMult into amps by multiplying by the parent's
        /// BaseI. For example, 1x to 10x at a BaseI of 100 A gives 100 A to 1000 A.
        /// </summary>
        protected void GetMinMaxCurrent(out double MinI, out double MaxI)
        {
            double MinIrMult;
            double MaxIrMult;
            GetMinMaxMult(out MinIrMult, out MaxIrMult);
            double dBase = m_Parent.BaseI;
            MinI = MinIrMult * dBase;
            MaxI = MaxIrMult * dBase;
        }
        /// <summary>
        /// The parameters Min and Max hide the properties of the same name inside this method. The
        /// lower bound is the element's own pickup factor, and the upper bound is the next
        /// element's factor. Types not listed leave both at 0.
        /// </summary>
        protected void GetMinMaxMult(out double Min, out double Max)
        {
            Min = 0;
            Max = 0;
            if (m_Parent.ElementType == ELEMENTS.LONG_TIME)
            {
                Min = g.LongTimeElement.dPickupFactor;
                Max = g.ShortTimeElement.dPickupFactor;
                // A long-time record with no short-time factor takes its upper bound from the
                // instantaneous factor.
                if (Max == 0)
                    Max = g.InstElement.dPickupFactor;
            }
            if (m_Parent.ElementType == ELEMENTS.SHORT_TIME)
            {
                Min = g.ShortTimeElement.dPickupFactor;
                Max = g.InstElement.dPickupFactor;
            }
            if (m_Parent.ElementType == ELEMENTS.INSTANT)
            {
                Min = g.InstElement.dPickupFactor;
            }
            if (m_Parent.ElementType == ELEMENTS.GROUND_FAULT)
            {
                Min = g.GroundElement.dPickupFactor;
            }
            // With no upper element, the span is six times the lower bound, e.g. 8 gives 8 to 48.
            if (Max == 0)
            {
                Max = Min * 6.0;
            }
            // When pickups are given in amps, dividing by BaseI turns them back into multiples.
            // For example, 400 A at a BaseI of 100 A becomes 4.
            if ((g.Data.BreakerInfo.IsPickupInAmps))
            {
                double aBaseI = m_Parent.BaseI;
                Min = Min / aBaseI;
                Max = Max / aBaseI;
            }
        }
        public string PercentPickupStr
        {
            get
            {
                // In percent mode the text is the multiplier as a whole percent, e.g. 3 gives
                // "300%". In amps mode the getter instead copies the multiple tag into the current
                // tag and returns an empty string.
                if (IsTiming && TimingIsPercent)
                    return (TimingIMultiplier * 100).ToString("F0") + "%";
                else if (RecordIsTimingInAmps())
                    m_CurrentTag.m_dValue = m_MultiplePercentTag.m_dValue;
                return "";
            }
            // Accepts a percent between 100 and 1500 (1x to 15x) through g.ValidateValue. Whatever
            // dPct holds afterwards is stored back as a multiplier.
            set
            {
                double dMin, dMax;
                double MinIrMult = 1.0;
                GetMinMaxCurrent(out dMin, out dMax);
                double MaxIrMult = 15.0;
                double dPct = TimingIMultiplier * 100.0;
                g.ValidateValue(value, MinIrMult * 100.0, MaxIrMult * 100, ref dPct, "N0");
                TimingIMultiplier = dPct / 100.0; 
                // Passes null, which by the INotifyPropertyChanged convention tells bindings that
                // every property may have changed.
                OnPropertyChanged(null);
                g.SetToPowerDB();
            }
        }
        /// <summary>
        /// Timing headers get "#Ndx" only when the parent has more than two records, e.g. the text
        /// for TimingMs followed by "#2", a line break and the time unit in parentheses.
        /// </summary>
        public string Name
        {
            get
            {
                string s = Properties.Resources.Pickup;
                if (IsTiming)
                {
                    s = Properties.Resources.TimingMs;
                    if (m_Parent.Records.Count > 2)
                        s = s + "#" + Ndx.ToString();
                    s = s + "\n(" + g.TimeUnitMs + ")";
                }
                return s;
            }
            set { }
        }
        /// <summary>
        /// In generic mode a unit stored with the limit overrides the default formatting; otherwise
        /// the default time or current formatter is used.
        /// </summary>
        protected string GetMinOrMaxStr(bool bMax)
        {
            double dVal = GetMinOrMax(bMax);
            string sUnit = (bMax) ? m_MaxTag.m_Unit : m_MinTag.m_Unit;
            if (IsTiming == true)
            {
                if (g.IsGeneric() && sUnit != "")
                    return g.TimeAndUnit(dVal, sUnit);
                else
                    return g.TimeAndUnit(dVal);
            }
            else
            {
                if (g.IsGeneric() && sUnit != "")
                    return g.CurrentAndUnitStr(dVal, sUnit);
                else
                    return g.CurrentAndUnitStr(dVal);
            }
        }
        /// <summary>
        /// Ground-fault parents use the ground curves; all others use the phase curves.
        /// </summary>
        protected List<CurvePoint> GetCurve(bool bMax)
        {
            List<CurvePoint> Curve = null;
            if (m_Parent.IsGround())
                Curve = (bMax) ? g.Data.BreakerInfo.MaxIGndCurve : g.Data.BreakerInfo.MinIGndCurve;
            else
                Curve = (bMax) ? g.Data.BreakerInfo.MaxICurve : g.Data.BreakerInfo.MinICurve;
            return Curve;
        }
        /// <summary>
        /// Generic and manual records use the stored limits. A zero pickup limit falls back to ±10%
        /// of Current, e.g. 200 A gives 180 A and 220 A, while a zero timing limit stays 0. Other
        /// records take the time from the breaker curve at Current, or scale Current by the pickup
        /// tolerance.
        /// </summary>
        protected double GetMinOrMax(bool bMax)
        {
            double dVal = 0;
            if (g.IsGeneric() || m_Parent.IsManual())
            {
                dVal = (bMax) ? m_MaxTag.m_dValue : m_MinTag.m_dValue;
                if (dVal == 0 && IsTiming == false)
                {
                    dVal = (bMax) ? Current * 1.1 : Current * .90;
                }
            }
            else
            {
                List<CurvePoint> Curve = GetCurve(bMax);
                if (IsTiming == true)
                {
                    dVal = CurveHelper.TimeFromCurrent(Curve, Current);
                }
                else
                {
                    dVal = g.ToK((bMax) ? MaxPuTol : MinPuTol) * Current;
                }
            }
            return dVal;
        }
        protected double GetMaxTimeForCurrent(double Current)
        {
            return CurveHelper.TimeFromCurrent(GetCurve(true), Current);
        }
        /// <summary>
        /// Returns a time scaled by 1000 from seconds, with a 10% margin. In generic mode it uses
        /// the max limit of record 1 of the active element. Otherwise it uses the max curve time at
        /// 110% of this record's max pickup, e.g. 110 A becomes 121 A, a curve time of 0.2 s
        /// becomes 0.22 s, and the result is 220.
        /// </summary>
        public double MinPickupPulseTime()
        {
            double dTime = 0.0;
            if (g.IsGeneric())
            {
                dTime = g.ActiveElementObj.Records[1].GetMinOrMax(true) * 1.1;
            }
            else
            {
                double dCurrent = GetMinOrMax(true);
                dTime = GetMaxTimeForCurrent(dCurrent * 1.1) * 1.1;
            }

            dTime *= 1000.0;
            return dTime;
        }
        /// <summary>
        /// A NaN tolerance on the parent means none is set, so the breaker's default tolerance is
        /// used. MinPuTol follows the same rule, and both setters ignore their values.
        /// </summary>
        public double MaxPuTol
        {
            get
            {
                double dMaxPuTol = m_Parent.MaxPuTol;
                if (double.IsNaN(dMaxPuTol))
                {
                    double dMinPuTol;
                    g.Data.BreakerInfo.GetDefaultMinMaxTol(out dMinPuTol, out dMaxPuTol);
                }
                return dMaxPuTol;
            }
            set { }
        }
        public double MinPuTol
        {
            get
            {
                double dMinPuTol = m_Parent.MinPuTol;
                if (double.IsNaN(dMinPuTol))
                {
                    double dMaxPuTol;
                    g.Data.BreakerInfo.GetDefaultMinMaxTol(out dMinPuTol, out dMaxPuTol);
                }
                return dMinPuTol;
            }
            set { }
        }

        /// <summary>
        /// The getter formats the current minimum first. Outside generic mode it also stores the
        /// computed curve value with unit "s" and rebuilds the range, so reading it keeps the min
        /// tag in step with the curve. MaxCurveValue does the same for the maximum.
        /// </summary>
        public string MinCurveValue
        {
            get
            {
                string retStr = GetMinOrMaxStr(false);
                if (g.IsGeneric() == false)
                {
                    m_MinTag.m_dValue = GetMinOrMax(false);
                    m_MinTag.m_Unit = "s";
                    UpdateRange();
                }
                return retStr;
            }
            // Parsed only in generic mode; otherwise the text is ignored, but the range is still
            // rebuilt and the window refreshed.
            set
            {
                if (g.IsGeneric())
                {
                    string Unit = "";
                    m_MinTag.m_dValue = g.ParseWithUnit(value, out Unit);
                    m_MinTag.m_Unit = Unit;
                }
                UpdateRange();
                g.Main.Refresh();
            }
        }
        public string MaxCurveValue
        {
            get
            {
                string retStr = GetMinOrMaxStr(true);
                if (g.IsGeneric() == false)
                {
                    m_MaxTag.m_dValue = GetMinOrMax(true);
                    m_MaxTag.m_Unit = "s";
                    UpdateRange();
                }
                return retStr;
            }
            set
            {
                if (g.IsGeneric())
                {
                    string Unit = "";
                    m_MaxTag.m_dValue = g.ParseWithUnit(value, out Unit);
                    m_MaxTag.m_Unit = Unit;
                }
                UpdateRange();
                g.Main.Refresh();
            }
        }

        /// <summary>
        /// Accepted only in amps mode and only if g.ValidateValue succeeds against the element's
        /// min/max current from GetMinMaxCurrent. On success the amps value goes into both the
        /// current and the multiple tags.
        /// </summary>
        public string CurrentStr
        {
            set
            {
                if (RecordIsTimingInAmps())
                {
                    double MinI = 0;
                    double MaxI = 0;
                    GetMinMaxCurrent(out MinI, out MaxI);
                    double dCurrent = 0;
                    if (g.ValidateValue(value, MinI, MaxI, ref dCurrent, "F1"))
                    {
                        m_CurrentTag.m_dValue = dCurrent;
                        m_MultiplePercentTag.m_dValue = dCurrent;
                        g.SetToPowerDB();
                    }
                }
            }
            // Formats Current, so reading it can also update the tags as described on Current.
            get { return g.CurrentAndUnitStr(Current); }
        }
        public string ManualCurrentStr
        {
            set { }
            get { return g.CurrentAndUnitStr(ManualCurrent); }
        }
        public string TimeStr
        {
            get { return g.TimeAndUnit(Time); }
        }
        public string PhaseStr
        {
            get { return g.PhaseStr(PhaseNdx); }
        }
        public string TestName
        {
            set { m_TestNameTag.m_sValue = value; }
            get { return m_TestNameTag.m_sValue; }
        }
        public TestRecord testRecord
        {
            set { }
            get { return this; }
        }
        /// <summary>
        /// Casts the enums to list indices: the phase picks the AfAlTestPoint, and AfAl picks its
        /// as-found or as-left point.
        /// </summary>
        public double Val(PHASE phaseNdx, AFAL AfAl)
        {
            return Phase[(int)phaseNdx].AfAl[(int)AfAl].fValue;
        }
        /// <summary>
        /// Inclusive check against the computed limits. There is no blank case here: with both
        /// limits at 0, only a value of exactly 0 passes.
        /// </summary>
        public bool IsPass(double Val)
        {
            return (Val >= Min && Val <= Max);
        }
        /// <summary>
        /// NaN fails every comparison, so a no-trip value is shown in red.
        /// </summary>
        public string PassFailColor(PHASE phaseNdx, AFAL AfAl)
        {
            double Val = Phase[(int)phaseNdx].AfAl[(int)AfAl].fValue;
            if (IsPass(Val) == false)
                return "Red";
            return "Black";
        }
        /// <summary>
        /// NaN shows the no-trip text; otherwise the value is formatted as a time for timing
        /// records or as a current for pickup records.
        /// </summary>
        public string ValStr(PHASE phaseNdx, AFAL AfAl)
        {
            double Val = Phase[(int)phaseNdx].AfAl[(int)AfAl].fValue;
            if (double.IsNaN(Val))
                return Properties.Resources.NoTrip;
            if (IsTiming)
                return g.TimeAndUnit(Val);
            return g.CurrentAndUnitStr(Val);
        }

        /// <summary>
        /// Removes every tag this record created from g.m_TagMap, then those of each phase's two
        /// test points.
        /// </summary>
        public void ClearTags()
        {
            g.m_TagMap.Remove(this.m_CurrentTag);
            g.m_TagMap.Remove(this.m_MinTag);
            g.m_TagMap.Remove(this.m_MaxTag);
            g.m_TagMap.Remove(this.m_MultiplePercentTag);
            g.m_TagMap.Remove(this.m_TestNameTag);
            g.m_TagMap.Remove(this.m_ManualCurrentTag);
            g.m_TagMap.Remove(this.m_RowVisibleTag);
            g.m_TagMap.Remove(this.m_OverRideRowVisibleTag);
            g.m_TagMap.Remove(this.m_TimingModeTag);
            g.m_TagMap.Remove(this.m_CommentsTag);
            g.m_TagMap.Remove(m_RangeTag);
            foreach (AfAlTestPoint tp in Phase)
                tp.ClearTags();
        }
    }

}
