/*
 * Models one molded-case breaker in a multi-breaker test sheet: nameplate fields, min/max
 * trip-time limits with their units, page break and comments each live in a TagMapRecord, and four
 * McPerPhase rows hold the measured results. UpdatePassFail grades every phase's trip time against
 * the min/max limits and its current against a percentage band around the instantaneous rating,
 * using tolerance tags that are static and so shared by all breakers. Setting the instantaneous
 * rating re-grades and refreshes the main view, while the time-limit setters only refresh. Most
 * other properties are binding helpers driven by g.InReport and by the flags, count and position
 * read from the parent MultiMoldedCaseCollection. ManualRecordsCollection is a separate observable
 * list whose Refresh renumbers suffixes and reports the row count.
 */
using System.Collections.Generic;
using System.Windows;
using PelneRix;
using System.Collections.ObjectModel;
using System;
using Spi4000App.Properties;

namespace Spi4000App
{
    public class MultiMoldedCaseRecord : TagMapParent
    {
        //show these comments even when not in print preview
        //this is enabled via the Delete Contents of Record PopUp "Comments" checkbox
        public bool m_bForceCommentsVisible = false;
        /// <summary>
        /// The owning collection; the header, the position from m_Ndx and the MV-drop and neutral
        /// flags are all read from it, so a null parent makes those getters throw.
        /// </summary>
        protected MultiMoldedCaseCollection m_Parent;
        protected TagMapRecord m_BreakerIdentificationTag;
        protected TagMapRecord m_MfgTag;
        protected TagMapRecord m_TypeTag;
        protected TagMapRecord m_FrameTag;
        protected TagMapRecord m_TripTag;
        protected TagMapRecord m_InstTag;
        protected TagMapRecord m_PageBreakTag;
        protected TagMapRecord m_MinTag;
        protected TagMapRecord m_MinUnitTag;
        protected TagMapRecord m_MaxTag;
        protected TagMapRecord m_MaxUnitTag;
        protected TagMapRecord m_CommentsTag;
        /// <summary>
        /// The tolerance tags are static, so every breaker record shares one min/max percentage
        /// pair. Changing it on any record moves the limits for all of them. They start at their
        /// reset values, -10 and 10, a band of plus or minus 10 percent around the instantaneous
        /// rating.
        /// </summary>
        protected static TagMapRecord m_InstMinToleranceTag = new TagMapRecord
            (
                @"Molded Case Min Tolerance",
                @"Mc__MinTolerance",
                "",
                g.m_TagMap,
                true,
                null
            )
        { m_ResetValue = "-10", m_sValue = "-10" };
        protected static TagMapRecord m_InstMaxToleranceTag = new TagMapRecord
            (
                @"Molded Case Max Tolerance",
                @"Mc__MaxTolerance",
                "",
                g.m_TagMap,
                true,
                null
            )
        { m_ResetValue = "10", m_sValue = "10" };
        public string m_BreakerHeader
        {
            get
            {
                // For the record at index 1 of a collection of 3 with identification "A12", this
                // gives BreakerString + " 2 " + OfString + " 3 : A12"; with no identification the
                // " : " part is left off.
                string sOut = Resources.BreakerString + " " + (this.m_Ndx + 1).ToString() + " " + Resources.OfString + " " + this.m_Parent.Count.ToString();
                if (this.m_BreakerIdentification != "")
                {
                    sOut += " : " + this.m_BreakerIdentification;
                }

                return sOut;
            }
            set
            {
            }
        }


        private int m_Ndx//this is set to a read-only because xaml binds to it and when we insert a new element, the converters are not re-invoked
        {
            get
            {
                // IndexOf searches the parent on every read, so the number follows inserts and
                // deletes; a record not in its parent gets -1 and the header would show 0.
                return this.m_Parent.IndexOf(this);
            }
        }

        /// <summary>
        /// The breaker's result: the fold of its phase rows, so one failed phase fails it.
        /// </summary>
        public PelneRix.PFE m_Pfe
        {
            get
            {
                // Starting from Blank means a breaker with no graded phase stays Blank.
                PFE pfe = PFE.Blank;
                foreach (McPerPhase p in m_PerPhase)
                    pfe.Update(p.m_Pfe);
                return pfe;
            }
        }

        //Update the per phase pass/fail of the trip time and the instantaneous current
        public void UpdatePassFail()
        {
            for (int ph = 0; ph < m_PerPhase.Count; ph++)
            {
                McPerPhase p = m_PerPhase[ph];
                // Reset to Blank first so a phase whose trip-time box was emptied loses its old
                // Pass or Fail.
                p.m_TripTime.m_Pfe = PFE.Blank;

                //Beware degenerate test- Min == Max == 0
                if (m_dMin != m_dMax && !mg.IsNullOrWhiteSpace(p.m_TripTime.str))//only set value if text box not empty
                {
                    // Both limits are inclusive: with min 0.5 and max 2, a time of 2 passes and
                    // 2.1 fails. Only the numeric tag values are compared; the unit tags are not
                    // consulted here.
                    p.m_TripTime.m_Pfe = ((p.m_TripTime.value < this.m_dMin) || (p.m_TripTime.value > this.m_dMax)) ? PFE.Fail : PFE.Pass;
                }

                //All we can do for pass/fail on this value is to see if it is within the tolerance of the instantaneous rating
                p.m_InstAmps.m_Pfe = PFE.Blank;
                if (!mg.IsNullOrWhiteSpace(p.m_InstAmps.str))//only set value if text box not empty
                {
                    // Tolerances are percentages added to 1: with a rating of 400 and the default
                    // -10 and 10, dMin is 400 × 0.9 = 360 and dMax is 400 × 1.1 = 440, so 445
                    // fails and 360 passes.
                    double dMin = m_InstRating * (1 + m_InstMinToleranceTag.m_dValue / 100);
                    double dMax = m_InstRating * (1 + m_InstMaxToleranceTag.m_dValue / 100);
                    p.m_InstAmps.m_Pfe = (p.m_InstAmps.value < dMin || p.m_InstAmps.value > dMax) ? PFE.Fail : PFE.Pass;
                }
            }
        }
        /// <summary>
        /// Copies through the public properties, so m_Min and m_Max are re-parsed with their units
        /// and each setter refreshes the main view. Because m_Min and m_Max are assigned before
        /// m_Inst, the UpdatePassFail run by the m_Inst setter already grades against the copied
        /// limits. Identification, comments and page break stay as they were.
        /// </summary>
        public void CopyNameplate(MultiMoldedCaseRecord src)
        {
            m_Min = src.m_Min;
            m_Max = src.m_Max;
            m_Mfg = src.m_Mfg;
            m_Inst = src.m_Inst;
            m_Type = src.m_Type;
            m_Frame = src.m_Frame;
            m_Trip = src.m_Trip;
        }

        /// <summary>
        /// Clears the identification, which CopyNameplate leaves alone; the min and max unit tags,
        /// comments, page break and phase results are kept.
        /// </summary>
        public void ClearNameplate()
        {
            this.m_BreakerIdentificationTag.Clear();
            this.m_MinTag.Clear();
            this.m_MaxTag.Clear();
            this.m_MfgTag.Clear();
            this.m_InstTag.Clear();
            this.m_TypeTag.Clear();
            this.m_FrameTag.Clear();
            this.m_TripTag.Clear();
        }

        public double m_dMin//utility to get the actual time out of a null string or value
        {
            get
            {
                return m_MinTag.m_dValue;
            }
        }
        public double m_dMax//utility to get the actual time out of a null string or value
        {
            get
            {
                return m_MaxTag.m_dValue;
            }
        }


        public Visibility m_CommentsVisible
        {
            get
            {
                // Outside a report comments always show; inside one they collapse only when empty
                // and not forced by m_bForceCommentsVisible.
                if (g.InReport)
                {
                    if (this.m_Comments == "" && !this.m_bForceCommentsVisible)
                    {
                        return Visibility.Collapsed;
                    }
                }

                return Visibility.Visible;
            }
        }

        public Visibility IsOptionsVisible
        {
            get
            {
                // Visible only in an on-screen report view: collapsed outside reports and while a
                // report is printing.
                if (!g.InReport || mg.m_bPrintingReport)//will be hidden when printing
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility m_BreakerVisible
        {
            get
            {
                // A breaker with nothing entered disappears from reports but stays on screen so it
                // can still be filled in.
                if (g.InReport && IsEmpty())
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private bool IsEmpty()
        {
            // Checks the identification, the nameplate strings and the time limits; the
            // instantaneous rating and comments are not counted. m_Min and m_Max return "" when
            // their tags are blank, so unset limits count as empty.
            bool bNotEmptyRecord = !mg.IsNullOrWhiteSpace(this.m_BreakerIdentification) || !mg.IsNullOrWhiteSpace(this.m_Mfg) || !mg.IsNullOrWhiteSpace(this.m_Type) || !mg.IsNullOrWhiteSpace(this.m_Frame) || !mg.IsNullOrWhiteSpace(this.m_Trip) || !mg.IsNullOrWhiteSpace(this.m_Min) || !mg.IsNullOrWhiteSpace(this.m_Max);

            // One phase row with any reading makes the whole breaker non-empty, so the loop stops
            // at the first such row.
            foreach (McPerPhase OnePar in m_PerPhase)
            {
                if (!OnePar.IsEmpty())
                {
                    //this renders the breaker
                    bNotEmptyRecord = true;
                    break;
                }
            }

            if (!bNotEmptyRecord)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ClearResults()//we use this so we can wipe out any garbage left over from a simulation
        {
            // Assumes exactly four phase rows, as the constructor creates; only phase results are
            // wiped, the nameplate stays.
            for (int nPhase = 0; nPhase < 4; nPhase++)
            {
                this.m_PerPhase[nPhase].Clear();
    
            }
        }

        public string UseMvDropStr
        {
            get
            {
                // The parent's m_bUseMvDrop flag picks which test title the view shows.
                if (!m_Parent.m_bUseMvDrop)
                {
                    return Resources.ContactResistanceTest;
                }
                else
                { 
                    return Resources.MvDropTest;
                }
    
            }
        }

        /// <summary>
        /// Static so McPerPhase and PlayValueVar rows can share it; returned as strings for XAML
        /// binding, with taller rows on screen than in a report.
        /// </summary>
        public static string RowHeight
        {
            get
            {
                if (!g.InReport)
                {
                    return "50";
                }
                return "30";
            }
        }

        public string NeutralColumnWidth
        {
            get
            {
                // "0" collapses the neutral column; "*" gives it a star share of the remaining
                // grid width.
                if (!m_Parent.m_bDisplayNeutral)
                {
                    return "0";
                }
                else
                {
                    return "*";
                }
            }
        }

        /// <summary>
        /// Reads and writes the static tag shared by all records. Setting it does not re-grade;
        /// phases take the new band on the next UpdatePassFail.
        /// </summary>
        public double m_InstMinTolerance
        {
            get
            {
                return m_InstMinToleranceTag.m_dValue;
            }
            set
            {
                m_InstMinToleranceTag.m_dValue = value;
            }
        }
        public double m_InstMaxTolerance
        {
            get
            {
                return m_InstMaxToleranceTag.m_dValue;
            }
            set
            {
                m_InstMaxToleranceTag.m_dValue = value;
            }
        }

        public string m_BreakerIdentification
        {
            get
            {
                return this.m_BreakerIdentificationTag.m_sValue;
            }
            set
            {
                this.m_BreakerIdentificationTag.m_sValue = value;
            }
        }

        public string m_Mfg
        {
            get
            {
                return this.m_MfgTag.m_sValue;
            }
            set
            {
                this.m_MfgTag.m_sValue = value;
            }
        }

        public string m_Type
        {
            get
            {
                return this.m_TypeTag.m_sValue;
            }
            set
            {
                this.m_TypeTag.m_sValue = value;
            }
        }

        public string m_Frame
        {
            get
            {
                return this.m_FrameTag.m_sValue;
            }
            set
            {
                this.m_FrameTag.m_sValue = value;
            }
        }

        public string m_Trip
        {
            get
            {
                return this.m_TripTag.m_sValue;
            }
            set
            {
                this.m_TripTag.m_sValue = value;
            }
        }

        public double m_TripRating
        {
            get
            {
                return this.m_TripTag.m_dValue;
            }
        }

        public double m_InstRating
        {
            get
            {
                return this.m_InstTag.m_dValue;
            }
        }


        public string m_Inst
        {
            get
            {
                return m_InstTag.m_sValue;
            }
            set
            {
                // The value is stored before UpdatePassFail so the new rating sets the band, and
                // the refresh comes last so the view shows the new marks.
                this.m_InstTag.m_sValue = value;
                this.UpdatePassFail();

                g.Main.Refresh();
            }
        }

        public bool m_PageBreak
        {
            get
            {
                return this.m_PageBreakTag.m_bValue;
            }
            set
            {
                this.m_PageBreakTag.m_bValue = value;
            }
        }

        public string m_Min
        {
            get
            {
                if (mg.IsNullOrWhiteSpace(m_MinTag.m_sValue))//hide "0" if we aren't doing anything
                {
                    return "";
                }
                else
                {
                    return g.TimeAndUnit(this.m_MinTag.m_dValue, m_MinUnitTag.m_sValue);
                }
            }
            set
            {
                string sUnits = "";
                // g.ParseWithUnit splits the text into a number and a unit, which go to separate
                // tags; the getter joins them again through g.TimeAndUnit.
                this.m_MinTag.m_dValue = g.ParseWithUnit(value, out sUnits);
                this.m_MinUnitTag.m_sValue = sUnits;

                g.Main.Refresh();
            }
        }

        public string m_Max
        {
            get
            {
                if (mg.IsNullOrWhiteSpace(m_MaxTag.m_sValue))//hide "0" if we aren't doing anything
                {
                    return "";
                }
                else
                {
                    return g.TimeAndUnit(this.m_MaxTag.m_dValue, m_MaxUnitTag.m_sValue);
                }
            }
            set
            {
                string sUnits = "";
                this.m_MaxTag.m_dValue = g.ParseWithUnit(value, out sUnits);
                this.m_MaxUnitTag.m_sValue = sUnits;

                g.Main.Refresh();
            }
        }

        public string m_Comments
        {
            get
            {
                return this.m_CommentsTag.m_sValue;
            }
            set
            {
                this.m_CommentsTag.m_sValue = value;
            }
        }

        /// <summary>
        /// Filled with four rows by the constructor; list position equals each row's phase index.
        /// </summary>
        public List<McPerPhase> m_PerPhase { get; set; } = new List<McPerPhase>();

        public MultiMoldedCaseRecord(int Ndx, MultiMoldedCaseCollection parent)
        {
            this.m_Parent = parent;
            // Every nameplate tag gets this record as its parent argument, and the phase rows
            // built below do the same for theirs.
            this.m_BreakerIdentificationTag = new TagMapRecord("ID", @"Mc__Id", "", g.m_TagMap, true, this);
            this.m_MfgTag = new TagMapRecord("Molded Case Mfg", @"Mc__Mfg", "", g.m_TagMap, true, this);
            this.m_TypeTag = new TagMapRecord("Molded Case Type", @"Mc__Type", "", g.m_TagMap, true, this);
            this.m_FrameTag = new TagMapRecord("Molded Case Frame", @"Mc__Frame", "", g.m_TagMap, true, this);
            this.m_TripTag = new TagMapRecord("Molded Case Trip", @"Mc__Trip", "", g.m_TagMap, true, this);
            this.m_InstTag = new TagMapRecord("Molded Case Instantaneous", @"Mc__Inst", "", g.m_TagMap, true, this);
            this.m_MinTag = new TagMapRecord("Molded Case Minimum Time", @"Mc__Min", "", g.m_TagMap, true, this);
            this.m_MinUnitTag = new TagMapRecord("Molded Case Minimum Time Unit", @"Mc__MinUnit", "", g.m_TagMap, true, this);
            this.m_MaxTag = new TagMapRecord("Molded Case Maximum Time", @"Mc__Max", "", g.m_TagMap, true, this);
            this.m_MaxUnitTag = new TagMapRecord("Molded Case Maximum Time Unit", @"Mc__MaxUnit", "", g.m_TagMap, true, this);
            this.m_PageBreakTag = new TagMapRecord("Molded Case Page Break", @"Mc__PageBreak", "", g.m_TagMap, true, this);
            this.m_CommentsTag = new TagMapRecord("Molded Case Comments", @"Mc__Comments", "", g.m_TagMap, true, this);

            // Four rows, phase indexes 0 to 3, which appear as phases 1 to 4 in their tag names.
            for (int nPhase = 0; nPhase < 4; nPhase++)
            {
                this.m_PerPhase.Add(new McPerPhase(nPhase, this));
            }
        }

        public void Renum(string Suffix)
        {
            // The tags take their names from the suffix, so a new suffix marks them changed and
            // PowerDB live update sends them under it.
            if (this.m_Suffix != Suffix)
            {
                // The whole shared tag map is scanned and a record is marked only when its parent
                // is this breaker; calling again with the same suffix marks nothing.
                foreach (TagMapRecord t in g.m_TagMap.Where(t => t.m_Parent == this)) t.m_bDirty = true;
            }
            this.m_Suffix = Suffix;
        }
    }  // End of MultiMoldedCaseRecord class



    /// <summary>
    /// Holds manual-entry records; an item's m_Suffix is only right after Refresh has run.
    /// </summary>
    public class ManualRecordsCollection : ObservableCollection<ManualRecordData>
    {
        protected static ManualRecordData m_StaticSrcRecord = new ManualRecordData();


        /// <summary>
        /// Appends at the end; the new record gets its suffix on the next Refresh.
        /// </summary>
        public ManualRecordData NewRecord()
        {
            ManualRecordData NewElement = new ManualRecordData();
            this.Add(NewElement);

            return NewElement;
        }


        public void Refresh()
        {
            for (int ndx = 0; ndx < this.Count; ndx++)
            {
                // Suffixes follow list order and are 1-based: three records get "_1", "_2", "_3",
                // and after the first is removed a Refresh renames the others "_1" and "_2".
                this[ndx].m_Suffix = "_" + (ndx + 1).ToString();

            }

            // Keeps the stored row count in step with the list.
            g.Data.m_ManualNumRows = this.Count;
        } // end of Refresh()


        public ManualRecordsCollection()
        {
        } // end of default constuctor
    } // end of ManualRecordsCollection class
} // end of spi4000 namespace
