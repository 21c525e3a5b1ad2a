/*
 * Stores breaker test results as tag records, each built with a display name, a PowerDB field name
 * and a second key, and handed g.m_TagMap. InsulationResistanceData holds a three-by-three grid:
 * one InsulationResistanceRecord per measurement type, each holding one InsulationResistance per
 * phase, each with a raw reading tag and a temperature-corrected tag. Changing the equipment
 * temperature through its string property looks up a correction factor and rewrites all nine
 * corrected readings. ContactResistanceData holds three phase readings plus pass/fail, unit and
 * comment tags, and its phase setters call g.SetToPowerDB. MultiMoldedCaseCollection is a list of
 * rows whose tag suffixes are renumbered by Refresh.
 */
using System;
using System.Collections.Generic;

namespace Spi4000App
{
    public class InsulationResistance : ViewModelBase
    {
        /// <summary>
        /// The first three values, cast to int, index InsulationResistanceData.m_Record and give
        /// the one-based _R1 to _R3 suffix; NUM is matched by neither name switch below, so both
        /// return an empty string for it.
        /// </summary>
        public enum CrType
        {
            PH_PH, PH_FRAME, PH_LOAD, NUM
        }

        /// <summary>
        /// Gives the text that starts both tag display names built in the constructor.
        /// </summary>
        public string TypeStr(CrType type)
        {
            string str = "";
            switch (type)
            {
                case CrType.PH_PH: str = "Phase To Phase"; break;
                case CrType.PH_FRAME: str = "Phase To Frame"; break;
                case CrType.PH_LOAD: str = "Phase To Load"; break;
            }
            return str;
        }

        public void Clear()
        {
            m_ReadingTag.Clear();
        }
        /// <summary>
        /// Gives the PowerDB field prefix that the constructor joins with "Reading" or "20" and the
        /// phase.
        /// </summary>
        public string PowerDBCrTypeStr(CrType type)
        {
            string str = "";
            switch (type)
            {
                case CrType.PH_PH: str = "PolePole"; break;
                case CrType.PH_FRAME: str = "PoleFrame"; break;
                case CrType.PH_LOAD: str = "LineLoad"; break;
            }
            return str;
        }
        public PelneRix.TagMapRecord m_ReadingTag = null;
        public PelneRix.TagMapRecord m_CorectedReadingTag = null;
        /// <summary>
        /// Phase is zero-based: the display postfix keeps it as is, while the PowerDB and Ptd names
        /// add one. Worked example for PH_FRAME and Phase 1: display "Phase To Frame Insulation
        /// Resistance_1", PowerDB names "PoleFrameReadingP2" and "PoleFrame20P2", second keys
        /// "Pole2Reading_R2" and "xPole220Reading_R2".
        /// </summary>
        public InsulationResistance(CrType type, int Phase)
        {
            string Postfix = "_" + Phase.ToString();
            string PowerDBPhase = "P" + (Phase + 1).ToString();
            string PowerDBReading = PowerDBCrTypeStr(type) + "Reading" + PowerDBPhase;
            string PowerDBCorrected = PowerDBCrTypeStr(type) + "20" + PowerDBPhase;


            string PtdReading = "Pole" + (Phase + 1).ToString() + "Reading_R" + ((int)type + 1).ToString();
            string PtdCorrected = "xPole" + (Phase + 1).ToString() + "20Reading_R" + ((int)type + 1).ToString();


            m_ReadingTag = new PelneRix.TagMapRecord(TypeStr(type) + " Insulation Resistance" + Postfix, PowerDBReading, PtdReading, g.m_TagMap);
            // Only the raw reading tag gets m_WriteEmpty set to false; the corrected tag keeps
            // whatever its constructor gives.
            m_ReadingTag.m_WriteEmpty = false;

            m_CorectedReadingTag = new PelneRix.TagMapRecord(TypeStr(type) + " Twenty C Insulation Resistance" + Postfix, PowerDBCorrected, PtdCorrected, g.m_TagMap);
        }
    }
    public class InsulationResistanceRecord : ViewModelBase
    {
        /// <summary>
        /// Indexed by zero-based phase, 0 to 2, matching the Phase argument of the
        /// InsulationResistance constructor.
        /// </summary>
        public InsulationResistance[] m_Phase = new InsulationResistance[3];

        /// <summary>
        /// All three phases share the one measurement type passed in.
        /// </summary>
        public InsulationResistanceRecord(InsulationResistance.CrType type)
        {
            for (int i = 0; i < 3; ++i)
            {
                m_Phase[i] = new InsulationResistance(type, i);
            }
        }
        public void Clear()
        {
            foreach (InsulationResistance r in m_Phase)
            {
                r.Clear();
            }
        }
    }
    public class ContactResistanceData
    {
        /// <summary>
        /// Options show only while in a report that is not being printed; outside a report, or
        /// while printing, they collapse.
        /// </summary>
        public System.Windows.Visibility OptionsVisible
        {
            get
            {
                if (!g.InReport || PelneRix.mg.m_bPrintingReport)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// The comments area collapses only in a report with empty comments and no forcing; outside
        /// a report it is always visible.
        /// </summary>
        public System.Windows.Visibility m_CommentsVisible
        {
            get
            {
                if (g.InReport && m_Comments == "")
                {
                    if (m_bForceCommentsVisible)
                        return System.Windows.Visibility.Visible;
                    else
                        return System.Windows.Visibility.Collapsed;
                }
                else
                    return System.Windows.Visibility.Visible;
            }
        }
        public string m_Comments
        {
            get
            {
                return m_CommentsTag.m_sValue;
            }
            // When comments are emptied inside a report, the main view is refreshed and then the
            // force flag is reset, in that order.
            set
            {
                m_CommentsTag.m_sValue = value;
                if (g.InReport)
                {
                    if (value == "")
                    {
                        g.Main.Refresh();
                        m_bForceCommentsVisible = false;
                    }
                }
            }
        }
        public bool m_bForceCommentsVisible { get; set; }
        /// <summary>
        /// The three phase tags use one-based pole numbers in their PowerDB names; the pass/fail,
        /// unit and comment tags below pass an empty second key.
        /// </summary>
        public PelneRix.TagMapRecord m_ATag = new PelneRix.TagMapRecord("Phase A Contact Resistance", "Pole1PoleResistanceReading", "PR_R1", g.m_TagMap);
        public PelneRix.TagMapRecord m_BTag = new PelneRix.TagMapRecord("Phase B Contact Resistance", "Pole2PoleResistanceReading", "PR_R2", g.m_TagMap);
        public PelneRix.TagMapRecord m_CTag = new PelneRix.TagMapRecord("Phase C Contact Resistance", "Pole3PoleResistanceReading", "PR_R3", g.m_TagMap);
        public PelneRix.TagMapRecord m_CrPfeTag = new PelneRix.TagMapRecord("Contact Resistance Pass/Fail", "CrPfe", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_CrUnitTag = new PelneRix.TagMapRecord("Contact Resistance Unit", "CrUnit", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_CommentsTag = new PelneRix.TagMapRecord("Contact Resistance Comments", "CrComments", "", g.m_TagMap);

        /// <summary>
        /// The phase readings are set not to write when empty, and the unit gets "µΩ" as its reset
        /// value; Clear is called after that so the unit starts at micro-ohms.
        /// </summary>
        public ContactResistanceData()
        {
            m_ATag.m_WriteEmpty = false;
            m_BTag.m_WriteEmpty = false;
            m_CTag.m_WriteEmpty = false;
            m_CrUnitTag.m_ResetValue = "µΩ";
            m_CrUnitTag.Clear();
        }

        /// <summary>
        /// Turns the stored pass/fail text into a PFE value through GetPfe.
        /// </summary>
        public PelneRix.PFE CrPassFailEnum { get { return GetPfe(m_CrPfeTag.m_sValue); } }

        /// <summary>
        /// Builds a column label from the localized Phase word, the label g.PhaseStr gives for the
        /// index, and the current unit in parentheses.
        /// </summary>
        protected string GetPhaseCrUnit(int Ndx)
        {
            return Spi4000App.Properties.Resources.Phase + " " + g.PhaseStr(Ndx) + " (" + m_CrUnit + ")";
        }
        public System.Windows.Visibility IsVisible
        {
            get
            {
                if (IsEmpty()) return System.Windows.Visibility.Collapsed;
                else return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Each phase setter writes the tag and then calls g.SetToPowerDB; the B and C setters
        /// follow the same pattern.
        /// </summary>
        public string ContactResistance_A
        {
            get
            {
                return m_ATag.m_sValue;
            }
            set
            {
                m_ATag.m_sValue = value;
                g.SetToPowerDB();
            }
        }
        public string ContactResistance_B
        {
            get
            {
                return m_BTag.m_sValue;
            }
            set
            {
                m_BTag.m_sValue = value;
                g.SetToPowerDB();
            }
        }
        public string ContactResistance_C
        {
            get
            {
                return m_CTag.m_sValue;
            }
            set
            {
                m_CTag.m_sValue = value;
                g.SetToPowerDB();
            }
        }

        public void Clear()
        {
            m_ATag.Clear();
            m_BTag.Clear();
            m_CTag.Clear();
            m_CrPfeTag.Clear();
            m_CrUnitTag.Clear();
            m_CommentsTag.Clear();
        }

        /// <summary>
        /// Counts as empty only when all three phase readings are the empty string; pass/fail, unit
        /// and comment tags are not looked at.
        /// </summary>
        public bool IsEmpty()
        {
            bool bResult = true;

            if (ContactResistance_A != "" || ContactResistance_B != "" || ContactResistance_C != "")
                bResult = false;

            return bResult;
        }

        public string m_CrUnit
        {
            get
            {
                return m_CrUnitTag.m_sValue;
            }
            set
            {
                m_CrUnitTag.m_sValue = value;
            }
        }

        public string PhaseACrUnit { get { return GetPhaseCrUnit(0); } }
        public string PhaseBCrUnit { get { return GetPhaseCrUnit(1); } }
        public string PhaseCCrUnit { get { return GetPhaseCrUnit(2); } }

        /// <summary>
        /// Null or whitespace text yields Blank without trying to parse.
        /// </summary>
        public PelneRix.PFE GetPfe(string str)
        {
            PelneRix.PFE res = PelneRix.PFE.Blank;

            if (!PelneRix.mg.IsNullOrWhiteSpace(str))
            {
                try
                {
                    // Enum.Parse is case-sensitive and also accepts numeric strings, which map to
                    // that integer even without a matching PFE member. Any other unparsable text
                    // falls back to Blank through the empty catch.
                    res = (PelneRix.PFE)Enum.Parse(typeof(PelneRix.PFE), str);
                }
                catch
                {
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Each type's records are created in the constructor, so m_Record never holds null after
    /// construction.
    /// </summary>
    public class InsulationResistanceData : ViewModelBase
    {
        /// <summary>
        /// Unlike ContactResistanceData, the comments setter here does not reset this flag or
        /// refresh the view.
        /// </summary>
        public bool m_bForceCommentsVisible = false;
        public string m_Comments
        {
            get
            {
                return m_CommentsTag.m_sValue;
            }
            set
            {
                m_CommentsTag.m_sValue = value;
            }
        }
        /// <summary>
        /// The temperature and correction-factor tags are read and written as doubles through
        /// m_dValue by the properties below.
        /// </summary>
        public PelneRix.TagMapRecord m_EquipmentTempTag = new PelneRix.TagMapRecord("Equipment Temperature", "EquipmentTemperature", "EquipmentTemp", g.m_TagMap);
        public PelneRix.TagMapRecord m_TcfTag = new PelneRix.TagMapRecord("Temperature Correction Factor", "Tcf", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_PhPhPfeTag = new PelneRix.TagMapRecord("Phase-to-Phase Pass/Fail", "PhPhPfe", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_PhFramePfeTag = new PelneRix.TagMapRecord("Phase-to-Frame Pass/Fail", "PhFramePfe", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_LineLoadPfeTag = new PelneRix.TagMapRecord("Line-to-Load Pass/Fail", "LineLoadPfe", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_IrUnitTag = new PelneRix.TagMapRecord("Isulation Resistance Unit", "IrUnit", "", g.m_TagMap);
        public PelneRix.TagMapRecord m_CommentsTag = new PelneRix.TagMapRecord("Isulation Resistance Comments", "IrComments", "", g.m_TagMap);

        /// <summary>
        /// Indexed by (int)InsulationResistance.CrType: 0 phase to phase, 1 phase to frame, 2 phase
        /// to load.
        /// </summary>
        public InsulationResistanceRecord[] m_Record = new InsulationResistanceRecord[3];
        public PelneRix.PFE _Pfe = PelneRix.PFE.Fail;

        public InsulationResistanceData()
        {
            // Clear data puts the unit back to megohms, as the contact resistance unit goes back
            // to micro-ohms.
            m_IrUnitTag.m_ResetValue = "M";
            // Sets the current unit as well as the reset value, so a new instance shows megohms
            // before any Clear.
            m_IrUnit = "M";
            m_EquipmentTempTag.m_WriteEmpty = false;
            m_TcfTag.m_WriteEmpty = false;
            // Each loop index is cast to CrType, so record i holds the readings of type i for all
            // three phases.
            for (int i = 0; i < 3; ++i)
            {
                m_Record[i] = new InsulationResistanceRecord((InsulationResistance.CrType)i);
            }
        }

        public System.Windows.Visibility m_CommentsVisible
        {
            get
            {
                if (g.InReport && m_Comments == "")
                {
                    if (m_bForceCommentsVisible)
                        return System.Windows.Visibility.Visible;
                    else
                        return System.Windows.Visibility.Collapsed;
                }
                else
                    return System.Windows.Visibility.Visible;
            }
        }
        public System.Windows.Visibility OptionsVisible
        {
            get
            {
                if (!g.InReport || PelneRix.mg.m_bPrintingReport)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets the temperature, factor, pass/fail and unit tags, then each record's raw reading
        /// tags through InsulationResistanceRecord.Clear.
        /// </summary>
        public void Clear()
        {
            m_EquipmentTempTag.Clear();
            m_TcfTag.Clear();
            m_PhPhPfeTag.Clear();
            m_PhFramePfeTag.Clear();
            m_LineLoadPfeTag.Clear();
            m_IrUnitTag.Clear();
            foreach (InsulationResistanceRecord r in m_Record)
            {
                r.Clear();
            }
        }
        /// <summary>
        /// Empty only when all nine raw readings, three types by three phases, are the empty
        /// string; corrected readings are not checked.
        /// </summary>
        public bool IsEmpty()
        {
            bool bResult = true;

            for (int type = 0; type < 3; ++type)
            {
                InsulationResistance.CrType t = (InsulationResistance.CrType)type;
                for (int Phase = 0; Phase < 3; ++Phase)
                {
                    if (GetReading(t, Phase) != "")
                        bResult = false;
                }
            }
            return bResult;
        }
        public PelneRix.PFE PhPhPassFailEnum { get { return GetPfe(m_PhPhPfeTag.m_sValue); } }
        public PelneRix.PFE LineLoadPassFailEnum { get { return GetPfe(m_LineLoadPfeTag.m_sValue); } }
        public PelneRix.PFE PhFramePassFailEnum { get { return GetPfe(m_PhFramePfeTag.m_sValue); } }

        public PelneRix.PFE GetPfe(string str)
        {
            // Null, empty or whitespace text yields Blank without parsing. Otherwise the rules
            // match ContactResistanceData.GetPfe.
            PelneRix.PFE res = PelneRix.PFE.Blank;

            if (!PelneRix.mg.IsNullOrWhiteSpace(str))
            {
                try
                {
                    res = (PelneRix.PFE)Enum.Parse(typeof(PelneRix.PFE), str);
                }
                catch
                {
                }
            }

            return res;
        }

        public string m_IrUnit
        {
            get
            {
                return m_IrUnitTag.m_sValue;
            }
            set
            {
                m_IrUnitTag.m_sValue = value;
            }
        }

        public string PhaseAUnit { get { return GetPhaseUnit(0); } }
        public string PhaseBUnit { get { return GetPhaseUnit(1); } }
        public string PhaseCUnit { get { return GetPhaseUnit(2); } }
        /// <summary>
        /// The unit text is a prefix joined directly to Ω, so the default "M" gives a label ending
        /// in "(MΩ)".
        /// </summary>
        protected string GetPhaseUnit(int Ndx)
        {
            return Spi4000App.Properties.Resources.Phase + " " + g.PhaseStr(Ndx) + " (" + m_IrUnit + "Ω)";
        }
        public System.Windows.Visibility IsVisible
        {
            get
            {
                if (IsEmpty()) return System.Windows.Visibility.Collapsed;
                else return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Looks up the factor for the current equipment temperature, then rewrites each of the
        /// nine corrected readings from its raw reading. An empty reading gives an empty corrected
        /// value; text that double.TryParse rejects counts as 0 and gives "0.000". Example: reading
        /// "250" with factor 1.2 gives "300.000". The product reads the factor back from the tag
        /// just set through Tcf.
        /// </summary>
        public void UpdateTemperatureCorrection()
        {
            Tcf = g.m_TempLookup.GetK(EquipementTemperature);
            for (int type = 0; type < 3; ++type)
            {
                InsulationResistance.CrType t = (InsulationResistance.CrType)type;
                for (int Phase = 0; Phase < 3; ++Phase)
                {
                    string reading = GetReading(t, Phase);
                    if (reading == "")
                    {
                        SetReading20(t, Phase, "");
                    }
                    else
                    {
                        double d = 0;
                        double.TryParse(reading, out d);
                        SetReading20(t, Phase, (d * m_TcfTag.m_dValue).ToString("F3"));
                    }
                }
            }
        }
        public double Tcf
        {
            get
            {
                return m_TcfTag.m_dValue;
            }
            set
            {
                m_TcfTag.m_dValue = value;
            }
        }
        public double EquipementTemperature
        {
            get
            {
                return m_EquipmentTempTag.m_dValue;
            }
            set
            {
                m_EquipmentTempTag.m_dValue = value;
            }
        }
        /// <summary>
        /// Setting the factor through this string does not recompute the corrected readings; only
        /// the temperature string setter does that.
        /// </summary>
        public string TcfStr
        {
            get
            {
                return Tcf.ToString("F3");
            }
            set
            {
                Tcf = PelneRix.mg.DoubleTryParse(value);
            }
        }
        /// <summary>
        /// The setter parses the text, recomputes the factor and all corrected readings, raises a
        /// change for every property by passing null, then refreshes the main view; the recompute
        /// must come first so the refresh shows the new values.
        /// </summary>
        public string EquipmentTemperatureStr
        {
            get
            {
                return EquipementTemperature.ToString("F3");
            }
            set
            {
                EquipementTemperature = PelneRix.mg.DoubleTryParse(value);
                UpdateTemperatureCorrection();
                OnPropertyChanged(null);
                g.Main.Refresh();
            }
        }
        /// <summary>
        /// The nine Ph properties are fixed bindings for one type and phase each; the name suffix
        /// is one-based while the phase index passed is zero-based.
        /// </summary>
        public string PhPh_1
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_PH, 0);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_PH, 0, value);
            }
        }
        public string PhPh_2
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_PH, 1);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_PH, 1, value);
            }
        }
        public string PhPh_3
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_PH, 2);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_PH, 2, value);
            }
        }

        public string PhFrame_1
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_FRAME, 0);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_FRAME, 0, value);
            }
        }
        public string PhFrame_2
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_FRAME, 1);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_FRAME, 1, value);
            }
        }
        public string PhFrame_3
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_FRAME, 2);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_FRAME, 2, value);
            }
        }

        public string PhLoad_1
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_LOAD, 0);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_LOAD, 0, value);
            }
        }
        public string PhLoad_2
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_LOAD, 1);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_LOAD, 1, value);
            }
        }
        public string PhLoad_3
        {
            get
            {
                return GetReading(InsulationResistance.CrType.PH_LOAD, 2);
            }
            set
            {
                SetReading(InsulationResistance.CrType.PH_LOAD, 2, value);
            }
        }


        /// <summary>
        /// A type of NUM or a phase outside 0 to 2 indexes past the three-element arrays and
        /// throws.
        /// </summary>
        public string GetReading(InsulationResistance.CrType type, int Phase)
        {
            return m_Record[(int)type].m_Phase[Phase].m_ReadingTag.m_sValue;
        }
        public string GetReading20(InsulationResistance.CrType type, int Phase)
        {
            return m_Record[(int)type].m_Phase[Phase].m_CorectedReadingTag.m_sValue;
        }
        /// <summary>
        /// Writing a raw reading refreshes the main view but does not recompute its corrected
        /// reading.
        /// </summary>
        public void SetReading(InsulationResistance.CrType type, int Phase, string value)
        {
            m_Record[(int)type].m_Phase[Phase].m_ReadingTag.m_sValue = value;
            g.Main.Refresh();
        }
        /// <summary>
        /// Writes the corrected tag only, with no view refresh; UpdateTemperatureCorrection calls
        /// it for each cell.
        /// </summary>
        public void SetReading20(InsulationResistance.CrType type, int Phase, string value)
        {
            m_Record[(int)type].m_Phase[Phase].m_CorectedReadingTag.m_sValue = value;
        }
    }

    /// <summary>
    /// this class is for set breaker
    /// storage
    /// </summary> 
    public class MultiMoldedCaseCollection : List<MultiMoldedCaseRecord>
    {
        /// <summary>
        /// Backed by a static tag, so all collections share the value; only the exact text "true"
        /// reads as true, and any other text, "True" or empty included, reads as false.
        /// </summary>
        public bool m_bUseMvDrop
        {
            get
            {
                if (m_UseMvDropTag.m_sValue == "true")
                    return true;
                else
                    return false;
            }
            set
            {
                m_UseMvDropTag.m_sValue = value ? "true" : "false";
            }
        }

        /// <summary>
        /// Reads and writes g.BreakerInfo.m_bHasNeutral directly rather than m_DisplayNeutralTag.
        /// </summary>
        public bool m_bDisplayNeutral
        {
            get
            {
                return g.BreakerInfo.m_bHasNeutral;
            }
            set
            {
                g.BreakerInfo.m_bHasNeutral = value;
            }
        }

        /// <summary>
        /// A new row is numbered Count + 1 and given this collection; with the default -1 it is
        /// appended, otherwise inserted at the given index, where its number no longer matches its
        /// position until Refresh renumbers the rows.
        /// </summary>
        public MultiMoldedCaseRecord NewRecord(int InsertAtNdx = -1)
        {
            MultiMoldedCaseRecord d = new MultiMoldedCaseRecord(this.Count + 1, this);
            if (InsertAtNdx < 0)
                this.Add(d);
            else
                this.Insert(InsertAtNdx, d);
            return d;
        }
        /// <summary>
        /// Passes the update to each row in list order.
        /// </summary>
        public void UpdatePassFail()
        {
            for (int i = 0; i < this.Count; ++i)
            {
                this[i].UpdatePassFail();
            }
        }
        public void Refresh()
        {
            // Every call renumbers, so rows made again after a clear take their suffixes even
            // when there are as many as before. Suffixes are one-based, "_1" for the first row.
            for (int i = 0; i < this.Count; ++i)
            {
                this[i].Renum("_" + (i + 1).ToString());
            }
            // The row count is written on every call.
            g.Data.m_MoldedCaseNumRows = this.Count;
        }
        protected static PelneRix.TagMapRecord m_UseMvDropTag = new PelneRix.TagMapRecord("MC Millivolt Drop Flag", "McMvDropFlag", "", g.m_TagMap, true);
        protected static PelneRix.TagMapRecord m_DisplayNeutralTag = new PelneRix.TagMapRecord("MC Display Neutral Flag", "McDisplayNeutralFlag", "", g.m_TagMap, true);
        /// <summary>
        /// Built once, shared by all instances, with number 0 and no owning collection.
        /// </summary>
        protected static MultiMoldedCaseRecord m_BaseRecordForAltMaps = new MultiMoldedCaseRecord(0, null);
    }
}
