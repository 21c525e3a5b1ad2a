/*
 * Holds one manual breaker test result, either timing or pickup, as a set of TagMapRecord tags
 * registered in g.m_TagMap, and exposes them as properties for data binding. Typed properties read
 * and write the tags' string, double, int and bool slots, while display properties format values
 * with units, pick resource labels and decide visibility. The Min and Max string setters parse a
 * value and its unit, store both, raise a change for PassFailEnum and call g.Main.Refresh().
 * Header visibility compares this record with the one before it in g.Data.m_ManualRecords, so it
 * depends on list order.
 */
using PelneRix;
using Spi4000App.Properties;
using System.ComponentModel; 
using System.Windows; 

namespace Spi4000App
{
    public class ManualRecordData : TagMapParent, INotifyPropertyChanged
    {
        protected TagMapRecord m_BreakerIdTag;
        protected TagMapRecord m_TestNameTag;

        protected TagMapRecord m_IsTimingTag;
        protected TagMapRecord m_IsAsFoundTag;
        protected TagMapRecord m_PhaseTag;
        protected TagMapRecord m_CurrentTag;
        protected TagMapRecord m_TimeTag;
        protected TagMapRecord m_MinTag;
        protected TagMapRecord m_MaxTag;
        protected TagMapRecord m_MinUnitTag;
        protected TagMapRecord m_MaxUnitTag;
        protected TagMapRecord m_PassFailTag;
        protected TagMapRecord m_CommentsTag;
        /// <summary>
        /// Kept as a plain field rather than a tag; it is read only by m_CommentsVisible, where
        /// true keeps the comments row visible even when empty.
        /// </summary>
        public bool m_bShowComments = false;

        protected TagMapRecord m_PageBreakTag;
        /// <summary>
        /// Stored in the tag's bool slot; true makes m_HeaderVisiblity show this record's header
        /// even when the breaker ID matches the previous record.
        /// </summary>
        public bool m_PageBreak
        {
            get { return m_PageBreakTag.m_bValue; }
            set { m_PageBreakTag.m_bValue = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null name in PropertyChangedEventArgs is the WPF convention for "all properties
        /// changed", so calling this without an argument refreshes every binding.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public ManualRecordData()
        {
            // Every tag shares g.m_TagMap and this record as its last arguments; the boolean flag
            // is true for the identifying fields and page break, and false for measurements,
            // limits, pass/fail and comments.
            m_BreakerIdTag = new TagMapRecord("Manual BreakerID", "Manual__BreakerID", "", g.m_TagMap, true, this);
            m_IsTimingTag = new TagMapRecord("Manual Is Timing Test", "Manual__IsTiming", "", g.m_TagMap, true, this);
            m_IsAsFoundTag = new TagMapRecord("Manual Is As Found", "Manual__IsAsFound", "", g.m_TagMap, true, this);
            m_PhaseTag = new TagMapRecord("Manual As Phase", "Manual__Phase", "", g.m_TagMap, true, this);
            m_CurrentTag = new TagMapRecord("Manual Current", "Manual__Current", "", g.m_TagMap, false, this);
            m_TimeTag = new TagMapRecord("Manual Time", "Manual__Time", "", g.m_TagMap, false, this);
            m_MinTag = new TagMapRecord("Manual Min", "Manual__Min", "", g.m_TagMap, false, this);
            m_MaxTag = new TagMapRecord("Manual Max", "Manual__Max", "", g.m_TagMap, false, this);
            m_MinUnitTag = new TagMapRecord("Manual Min Unit", "Manual__MinUnit", "", g.m_TagMap, false, this);
            m_MaxUnitTag = new TagMapRecord("Manual Max Unit", "Manual__MaxUnit", "", g.m_TagMap, false, this);
            m_PassFailTag = new TagMapRecord("Manual Pass / Fail", "Manual__PassFail", "", g.m_TagMap, false, this);
            m_CommentsTag = new TagMapRecord("Manual Comments", "Manual__Comments", "", g.m_TagMap, false, this);

            m_TestNameTag = new TagMapRecord("Manual Test Name", "Manual__TestName", "", g.m_TagMap, true, this);
            m_PageBreakTag = new TagMapRecord("Manual Page Break ", "Manual__PageBreak", "", g.m_TagMap, true, this);
        }

        public string TimeStr => g.TimeAndUnit(m_Time);

        /// <summary>
        /// The allowed-units hint follows the test type: "s/ms/cy" for timing and "A/kA" for
        /// pickup.
        /// </summary>
        public string UnitsOptions => m_IsTiming ? "s/ms/cy" : "A/kA";

        public Visibility m_HeaderVisiblity
        {
            get
            {
                // The class does not override Equals, so IndexOf finds this exact instance. It
                // returns -1 when the record is not in the list, so the check below shows the
                // header both for the first record and for a detached one.
                int ndx = g.Data.m_ManualRecords.IndexOf(this);
                bool bShow = false;
                if (ndx <= 0)
                {
                    bShow = true;
                }
                else
                {
                    var prevRecord = g.Data.m_ManualRecords[ndx - 1];
                    // Ordinal string comparison, so "BRK1" and "brk1" count as different breakers
                    // and start a new header.
                    if (m_BreakerId != prevRecord.m_BreakerId)
                        bShow = true;
                    if (m_PageBreak)
                        bShow = true;
                }

                if (bShow == false)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }


        public string OptionsColumnWidth
        {
            get
            {
                // ".5*" gives the column a half star share of the grid only on the in-report
                // screen view; during printing or outside a report the width "0" hides it.
                return (g.InReport && mg.m_bPrintingReport == false)
                    ? ".5*" : "0";
            }
        }

        public Visibility m_CommentsVisible
        {
            get
            {
                // Collapsed only when all three hold: the show flag is off, the comments are empty
                // and the view is a report. In any other case the row is visible.
                if (!m_bShowComments)
                    if (m_Comments.Length == 0 && g.InReport)
                        return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string ManualCurrentStr
        {
            get { return g.CurrentAndUnitStr(m_Current); }
            // The setter discards the value, so the current changes only through m_Current.
            set { }
        }

        public string m_TestName
        {
            get { return m_TestNameTag.m_sValue; }
            set { m_TestNameTag.m_sValue = value; }
        }

        /// <summary>
        /// Recomputed on every read: Blank when both limits are 0, otherwise Pass when the timing
        /// test's time or the pickup test's current lies inside the inclusive range [m_Min, m_Max].
        /// For example, Min 0.05, Max 0.1 and Time 0.08 give Pass. The result overwrites _PfeEnum,
        /// so a value given to the setter lasts only until the next read.
        /// </summary>
        public PFE PassFailEnum
        {
            get
            {
                PFE pfe = PFE.Blank;
                double testVal = m_IsTiming ? m_Time : m_Current;

                // Only a zero in both limits gives Blank. With Min 0 and Max 5 the range is [0,
                // 5], so a current of 3 passes.
                if (m_Min != 0 || m_Max != 0)
                {
                    if (testVal >= m_Min && testVal <= m_Max)
                        pfe = PFE.Pass;
                    else
                        pfe = PFE.Fail;
                }
                _PfeEnum = pfe;
                return _PfeEnum;
            }
            set
            {
                _PfeEnum = value;
            }
        }

        /// <summary>
        /// Starts as Fail, but the first read of PassFailEnum replaces it with the computed result.
        /// </summary>
        protected PFE _PfeEnum = PFE.Fail;

        public string MinStr
        {
            get
            {
                // The stored unit string is passed to the formatter so the limit is shown in the
                // unit the user typed.
                return m_IsTiming ? g.TimeAndUnit(m_Min, m_MinUnitTag.m_sValue) : g.CurrentAndUnitStr(m_Min, m_MinUnitTag.m_sValue);
            }
            set
            {
                string sUnit;
                // The number goes into the double slot and the parsed unit into the separate unit
                // tag, so they must be written together.
                m_MinTag.m_dValue = g.ParseWithUnit(value, out sUnit);

                m_MinUnitTag.m_sValue = sUnit;

                // Notifying PassFailEnum makes bound views read it again, which recomputes the
                // result against the new limit.
                OnPropertyChanged(nameof(PassFailEnum));

                g.Main.Refresh();
            }
        }

        public string MaxStr
        {
            get
            {
                return m_IsTiming ? g.TimeAndUnit(m_Max, m_MaxUnitTag.m_sValue) : g.CurrentAndUnitStr(m_Max, m_MaxUnitTag.m_sValue);
            }
            set
            {
                string sUnit;
                // Same steps as MinStr: store the value and unit, notify PassFailEnum, then
                // refresh.
                m_MaxTag.m_dValue = g.ParseWithUnit(value, out sUnit);

                m_MaxUnitTag.m_sValue = sUnit;

                OnPropertyChanged(nameof(PassFailEnum));

                g.Main.Refresh();
            }
        }

        public string AsFoundAsLeftStr
        {
            get { return (m_IsAsFound)   ? Resources.AsFound : Resources.AsLeft; }
        }

        public string PhaseLblStr
        {
            get { return g.PhaseStr(m_PhaseNdx) ; }
        }

        public string m_Comments
        {
            get { return m_CommentsTag.m_sValue; }
            set { m_CommentsTag.m_sValue = value; }
        }

        public double m_Max  
        {
            get { return m_MaxTag.m_dValue; }
            set { m_MaxTag.m_dValue = value; }
        }

        public double m_Min  
        {
            get { return m_MinTag.m_dValue; }
            set { m_MinTag.m_dValue = value; }
        }

        public double m_Time  
        {
            get { return m_TimeTag.m_dValue; }
            set { m_TimeTag.m_dValue = value; }
        }

        public double m_Current  
        {
            get { return m_CurrentTag.m_dValue; }
            set { m_CurrentTag.m_dValue = value; }
        }

        public string m_BreakerId  
        {
            get { return m_BreakerIdTag.m_sValue; }
            // Unlike the other plain setters this one calls g.Main.Refresh(), because
            // m_HeaderVisiblity for this record and the next one depends on this value.
            set { m_BreakerIdTag.m_sValue = value; g.Main.Refresh();}
        }

        public string m_PassFail  
        {
            get { return m_PassFailTag.m_sValue; }
            set { m_PassFailTag.m_sValue = value; }
        }

        public bool m_IsTiming  
        {
            // Only the exact lowercase "true" reads as true; "True", an empty string or any other
            // text reads as false.
            get { return (m_IsTimingTag.m_sValue == "true") ? true : false; }
            set { m_IsTimingTag.m_sValue = (value) ? "true" : "false"; }
        }

        public bool m_IsAsFound  
        {
            get { return (m_IsAsFoundTag.m_sValue == "true") ? true : false; }
            set { m_IsAsFoundTag.m_sValue = (value) ? "true" : "false"; }
        }

        public int m_PhaseNdx  
        {
            // Read from the tag's int slot and passed to g.PhaseStr by PhaseLblStr to build the
            // label.
            get { return m_PhaseTag.m_iValue; }
            set { m_PhaseTag.m_iValue = value; }
        }

        public string TestTypeStr => m_IsTiming ? Resources.Timing : Resources.Pickup;
    }
}
