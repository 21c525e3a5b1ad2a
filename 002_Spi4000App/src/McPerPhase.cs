/*
 * Holds one phase's row of molded-case breaker test data: a trip time and an instantaneous
 * current, each a PlayValueVar, plus four text readings kept in TagMapRecords built with
 * g.m_TagMap. The constructor names every tag after the 1-based phase number, and the public
 * properties just read and write the records' values, so data binding edits the tags directly. The
 * owning breaker record creates four of these rows, folds their m_Pfe into its own result, and
 * calls IsEmpty to decide whether to hide itself in reports.
 */
using System.Windows;
using PelneRix;
using Spi4000App.Properties;
using System.Windows.Controls;

namespace Spi4000App
{
    public class McPerPhase
    {
        protected int m_PhaseNdx;

        /// <summary>
        /// Uses the breaker record's static row height so every phase row sizes like the breaker
        /// rows: "50" on screen, "30" in a report.
        /// </summary>
        public string RowHeight
        {
            get
            {
                return MultiMoldedCaseRecord.RowHeight;
            }
        }

        public string m_PhaseStr  // Just for simplified data binding
        {
            get
            {
                return g.PhaseStr(this.m_PhaseNdx);
            }
        }

        protected TagMapRecord m_VoltageOrResistanceTag;

        public string m_VoltageOrResistance
        {
            get
            {
                return this.m_VoltageOrResistanceTag.m_sValue;
            }
            set
            {
                this.m_VoltageOrResistanceTag.m_sValue = value;
            }
        }

        /// <summary>
        /// Starts from Blank and folds in the trip-time mark, then the current mark; both marks are
        /// written by MultiMoldedCaseRecord.UpdatePassFail, so this shows the result of its last
        /// run.
        /// </summary>
        public PFE m_Pfe
        {
            get
            {
                PFE Breaker_Pfe = PFE.Blank;
                Breaker_Pfe.Update(this.m_TripTime.m_Pfe);
                Breaker_Pfe.Update(this.m_InstAmps.m_Pfe);

                return Breaker_Pfe;
            }
        }

        public bool IsEmpty()
        {
            // The two readings are judged by number, not text, so a phase whose only entry is a
            // time or current of exactly 0 counts as empty; the four text fields count as filled
            // for any non-empty string, even whitespace.
            if (this.m_InstAmps.value != 0 ||
                this.m_TripTime.value != 0 ||
                this.m_IR_PH_PH != "" ||
                this.m_IR_PH_GND != "" ||
                this.m_IR_LINE_LOAD != "" ||
                this.m_VoltageOrResistance != "")
            {
                return false;
            }
            return true;

        }

        public PlayValueVar m_TripTime { get; set; }
        public PlayValueVar m_InstAmps { get; set; }

        /// <summary>
        /// The constructor replaces this record with a per-phase one named Mc__IR_PH_PH_ plus the
        /// phase number, so this initializer's record only holds the field until the constructor
        /// body runs; the same holds for the two IR records below.
        /// </summary>
        protected TagMapRecord m_IR_PH_PHTag = new TagMapRecord("IR_PH_PH", "", "", g.m_TagMap, true, null);

        public string m_IR_PH_PH
        {
            get
            {
                return this.m_IR_PH_PHTag.m_sValue;
            }
            set
            {
                this.m_IR_PH_PHTag.m_sValue = value;
            }
        }

        //Molded Case
        protected TagMapRecord m_IR_PH_GNDTag = new TagMapRecord("IR_PH_GND", "", "", g.m_TagMap, true, null);

        public string m_IR_PH_GND
        {
            get
            {
                return this.m_IR_PH_GNDTag.m_sValue;
            }
            set
            {
                this.m_IR_PH_GNDTag.m_sValue = value;
            }
        }
        protected TagMapRecord m_IR_LINE_LOADTag = new TagMapRecord("IR_LINE_LOAD", "", "", g.m_TagMap, true, null);

        public string m_IR_LINE_LOAD
        {
            get
            {
                return this.m_IR_LINE_LOADTag.m_sValue;
            }
            set
            {
                this.m_IR_LINE_LOADTag.m_sValue = value;
            }
        }

        public McPerPhase(int PhaseNdx, TagMapParent tmParent = null)
        {
            this.m_PhaseNdx = PhaseNdx;

            // PhaseNdx 2 gives "3", so the tags become Mc__TripTime_3, Mc__InstAmps_3 and so on,
            // and the descriptions read "Phase 3 ...".
            string sFrag = (PhaseNdx + 1).ToString();//0 based index to 1 based display
            // Trip time keeps 3 decimals with unit "s"; the current uses unit "A", which makes
            // PlayValueVar format it as a current rather than a time.
            this.m_TripTime = new PlayValueVar("Phase " + sFrag + " Trip Time", @"Mc__TripTime_" + sFrag, "s", 3, tmParent);

            this.m_InstAmps = new PlayValueVar("Phase " + sFrag + " Inst Current", @"Mc__InstAmps_" + sFrag, "A", 1, tmParent);

            this.m_VoltageOrResistanceTag = new TagMapRecord("Molded Case Voltage Or Resistance", @"Mc__VoltageOrResistance_" + sFrag, "", g.m_TagMap, false, tmParent);
            this.m_IR_PH_PHTag = new TagMapRecord("Molded Case Phase to Phase IR", @"Mc__IR_PH_PH_" + sFrag, "", g.m_TagMap, false, tmParent);
            this.m_IR_PH_GNDTag = new TagMapRecord("Molded Case Phase to Ground IR", @"Mc__IR_PH_GND_" + sFrag, "", g.m_TagMap, false, tmParent);
            this.m_IR_LINE_LOADTag = new TagMapRecord("Molded Case Line to Load IR", @"Mc__IR_LINE_LOAD_" + sFrag, "", g.m_TagMap, false, tmParent);
        }
        public void Renum(string Suffix)
        {
        }
        public void Clear()
        {
            this.m_TripTime.Clear();

            this.m_InstAmps.Clear();
            this.m_VoltageOrResistanceTag.Clear();
            this.m_IR_PH_PHTag.Clear();
            this.m_IR_PH_GNDTag.Clear();
            this.m_IR_PH_PHTag.Clear();
            this.m_IR_LINE_LOADTag.Clear();
        }
    }
}
