using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using PelneRix;
using s = Spi4000App.Properties.Resources;

namespace Spi4000App
{
    public class SpiModel : ViewModelBase
    {
        /// <summary>
        /// Serial number that this system will be generating a file for.
        /// </summary>
        public string SN;

        public BreakerInfoClass BreakerInfo = new BreakerInfoClass();

        protected PelneRix.TagMapRecord m_ManualList = new PelneRix.TagMapRecord("Manual Test List ", "", "ManualList", g.m_TagMap, true);
        protected PelneRix.TagMapRecord m_MoldedCaseList = new PelneRix.TagMapRecord("Molded Case List", "", "MoldedCaseList", g.m_TagMap, true);

        protected PelneRix.TagMapRecord m_ManualNumRowsTag = new PelneRix.TagMapRecord("Manual Num Tests", "Manual__NumRows", "", g.m_TagMap, true);
        protected PelneRix.TagMapRecord m_MoldedCaseNumRowsTag = new PelneRix.TagMapRecord("MC Num Breakers", "Mc__NumRows", "", g.m_TagMap, true);
        /// <summary>
        /// The row counts live in tag records, so reads and writes go straight to m_iValue.
        /// </summary>
        public int m_ManualNumRows
        {
            get { return m_ManualNumRowsTag.m_iValue; }
            set { m_ManualNumRowsTag.m_iValue = value; }
        }
        public int m_MoldedCaseNumRows
        {
            get { return m_MoldedCaseNumRowsTag.m_iValue; }
            set { m_MoldedCaseNumRowsTag.m_iValue = value; }
        }

        public ObservableCollection<TestElement> TimingPuTests = new ObservableCollection<TestElement>();
        /// <summary>
        /// The manual element is held at index 0 of the timing pu tests.
        /// </summary>
        public TestElement manualElement
        {
            // Index 0 is the slot the constructor fills with ELEMENTS.MANUAL.
            get
            {
                return TimingPuTests[0];
            }
        }

        public MultiMoldedCaseCollection m_MultiMoldedCaseRecords = new MultiMoldedCaseCollection();

        public HeaderData HeaderInfo = new HeaderData();
        public CompanyInfo m_CompanyInfo = new CompanyInfo();
        public TraceSelection traceSelection = new TraceSelection();

        /// <summary>
        /// Refreshes the properties of bindings...
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(null);
        }

        #region data
        /// <summary>
        /// Alternate setting elements displayed in report....
        /// </summary>
        public ElementGroup m_AlternateSettings = new ElementGroup();

        public InsulationResistanceData m_InsulationResistanceData = new InsulationResistanceData();
        public ContactResistanceData m_ContactResistanceData = new ContactResistanceData();

        /// <summary>
        /// The first index is 1 for ground elements and 0 for the rest. Lists are created on first
        /// use.
        /// </summary>
        public List<CurvePoint>[,] ResultPlotPoints = new List<CurvePoint>[2, g.NUM_PHASES];

        public ManualRecordsCollection m_ManualRecords = new ManualRecordsCollection();

        #endregion



        public SpiModel()
        {
            // we represent disjoint databases (manual vs. pu)  using a collection of pu record collections
            // i prefer this to having multiple members
            // 0 = manual
            // 1 = short time
            // 2 = long time
            // 3 = instantaneous
            // 4 = ground
            // 5 = report
            // 6 = molded case
            for (int i = 0; i < (int)ELEMENTS.NUM; ++i)
            {
                // The seven slots are filled with null first, so the ELEMENTS values 0 to 6 can
                // index the list directly.
                TimingPuTests.Add(null);
            }

            TimingPuTests[(int)ELEMENTS.MANUAL] = new TestElement(ELEMENTS.MANUAL, false);
            TimingPuTests[(int)ELEMENTS.SHORT_TIME] = new TestElement(ELEMENTS.SHORT_TIME, false);
            TimingPuTests[(int)ELEMENTS.LONG_TIME] = new TestElement(ELEMENTS.LONG_TIME, false);
            TimingPuTests[(int)ELEMENTS.INSTANT] = new TestElement(ELEMENTS.INSTANT, false);
            TimingPuTests[(int)ELEMENTS.GROUND_FAULT] = new TestElement(ELEMENTS.GROUND_FAULT, false);
            TimingPuTests[(int)ELEMENTS.REPORT] = new TestElement(ELEMENTS.REPORT, false);
            TimingPuTests[(int)ELEMENTS.MOLDED_CASE] = new TestElement(ELEMENTS.MOLDED_CASE, false);

            TimingPuTests[(int)ELEMENTS.MANUAL].Records.Clear();
        }



        #region results stuff

        /// <summary>
        /// Indices outside 0 to 2 give null.
        /// </summary>
        protected SolidColorBrush GetPhaseColor(int PhaseNdx)
        {
            SolidColorBrush ret = null;
            switch (PhaseNdx)
            {
                case 0:
                    ret = Brushes.White;
                    break;
                case 1:
                    ret = Brushes.Yellow;
                    break;
                case 2:
                    ret = Brushes.LightBlue;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Appends without clearing, so callers clear the lists first. Only timing records with a
        /// nonzero value for a selected phase and AF/AL trace add a point, at (current, value);
        /// OnlyPhase, when given, limits this to that phase. Failed points are red.
        /// </summary>
        protected void UpdateElementPoints(TestElement te, int OnlyPhase = -1)
        {
            double y;
            int groundNdx = te.IsGround() ? 1 : 0;
            foreach (TestRecord tr in te.Records)
            {
                for (int phase = 0; phase < g.NUM_PHASES; ++phase)
                {
                    if (traceSelection.IsPhase[phase] && (OnlyPhase == -1 || phase == OnlyPhase))
                    {   // time-current
                        for (int tstmode = 0; tstmode < 2; ++tstmode)
                        {
                            if (traceSelection.IsAfAl[tstmode])
                            {
                                if (tr.IsTiming)
                                {

                                    y = tr.Phase[phase].AfAl[tstmode].fValue;

                                    if (y != 0)
                                    {
                                        SolidColorBrush color = Brushes.Red;
                                        if (tr.IsPass(y))
                                        {
                                            color = GetPhaseColor(phase);
                                        }
                                        if (ResultPlotPoints[groundNdx, phase] == null)
                                        {
                                            ResultPlotPoints[groundNdx, phase] = new List<CurvePoint>();
                                        }

                                        ResultPlotPoints[groundNdx, phase].Add(new CurvePoint(tr.Current, y, color));
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        public void UpdateResultsPoint(TestElement Element, int phase)
        {
            int groundNdx = Element.IsGround() ? 1 : 0;
            if (ResultPlotPoints[groundNdx, phase] == null)
            {
                ResultPlotPoints[groundNdx, phase] = new List<CurvePoint>();
            }
            ResultPlotPoints[groundNdx, phase].Clear();
            UpdateElementPoints(Element, phase);

        }

        /// <summary>
        /// All eight lists are cleared, then rebuilt from the four elements. Long time, short time
        /// and instantaneous share the non-ground lists.
        /// </summary>
        public void UpdateResultsPoints()
        {
            for (int groundNdx = 0; groundNdx < 2; ++groundNdx)
            {
                for (int phase = 0; phase < g.NUM_PHASES; ++phase)
                {
                    if (ResultPlotPoints[groundNdx, phase] == null)
                    {
                        ResultPlotPoints[groundNdx, phase] = new List<CurvePoint>();
                    }
                    ResultPlotPoints[groundNdx, phase].Clear();
                }
            }

            UpdateElementPoints(g.LongTimeElement);
            UpdateElementPoints(g.ShortTimeElement);
            UpdateElementPoints(g.InstElement);
            UpdateElementPoints(g.GroundElement);
        }
        #endregion


        /// <summary>
        /// Sets all breakers to generic mode
        /// </summary>
        public void SetToGeneric(bool bClear = true, bool bWriteToPdb = true)
        {
            // With bClear false the element settings stay. The labels, the tag map read and the
            // generic breaker identity are applied either way.
            if (bClear)
            {
                Reset();
                g.LongTimeElement.ResetForGeneric();
                g.LongTimeElement.m_PickupFactor = "1.0";       // the default for generic is a 1.0 pickup.
                g.LongTimeElement.m_Band = "10";                // SKM Specifies 10....

                g.ShortTimeElement.ResetForGeneric();
                g.ShortTimeElement.m_PickupFactor = "5";        // the default for generic is a 5 pickup.
                g.ShortTimeElement.m_Band = ".5";               // SKM Specifies .5s...

                g.InstElement.ResetForGeneric();
                g.InstElement.m_PickupFactor = "10";            // the default for generic is a 10.0

                g.GroundElement.ResetForGeneric();
                g.GroundElement.m_PickupFactor = ".5";          // the default for generic is a .5 pickup.
                g.GroundElement.m_Band = ".05";                  // SKM Specifies .05s


                // Every element's pickup mode is set to X_TAP_PLUG.
                g.LongTimeElement.m_ePickupMode = PICKUP_MODE.X_TAP_PLUG;
                g.ShortTimeElement.m_ePickupMode = PICKUP_MODE.X_TAP_PLUG;
                g.InstElement.m_ePickupMode = PICKUP_MODE.X_TAP_PLUG;
                g.GroundElement.m_ePickupMode = PICKUP_MODE.X_TAP_PLUG;

            }
            g.Data.BreakerInfo.TapOrPlugLbl = s.Tap;// "Tap";
            g.Data.BreakerInfo.SensorOrFrameLbl = s.Sensor;// "Sensor";
            g.ReadPowerDBTagMap(false);

            {   // We do not have a curve file to refer to here...
                g.Data.BreakerInfo.CurveFile = "";
                g.Data.BreakerInfo.BreakerSource = SourceEnum.GENERIC;
                g.Data.BreakerInfo.BreakerType = BreakerInfoClass.TypeEnum.GENERIC;
                g.Data.BreakerInfo.Manufacturer = "";
                g.Data.BreakerInfo.Family = "";
                g.Data.BreakerInfo.Model = "";
                g.Data.BreakerInfo.Name = s.GenericBreaker;// "Generic Breaker";

            }
            if (bWriteToPdb)
            {
                g.SetToPowerDB();
            }
        }

        /// <summary>
        /// Resets the nameplate info and PU values
        /// </summary>
        public void Reset()
        {
            BreakerInfo.Reset();
        }

        /// <summary>
        /// Uses a dialog to ask the user if it is ok to clear the data....
        /// </summary>
        public bool ClearData(bool bForceKeepNameplate = false)
        {
            // Nothing changes if the user cancels, and the result tells the caller which.
            bool bOk = new PelneRix.OkCancelWindow(s.ClearDataOnCurveChange, "30").IsOk;

            if (bOk)
            {
                bool bUserPreference = true;
                // With bForceKeepNameplate the second question is skipped and the nameplate data
                // is kept.
                if (!bForceKeepNameplate)
                {   // Ask whether the nameplate data should be kept...
                    bUserPreference = PelneRix.mg.Message(s.KeepNameplateData, true);
                }

                // save the curve file, the three form layouts and alternate tag setting across the clear....
                string curveFile = g.Data.BreakerInfo.CurveFile;
                Dictionary<string, string> layouts = new[] { "Header__TableDef", "NamePlate__TableDef", "Inspection__TableDef" }.ToDictionary(n => n, n => g.m_TagMap.FindTag(n).m_sValue);
                bool useAlternateTags = g.Settings.UseAlternateTags;
                g.m_TagMap.ClearData(bUserPreference);
                g.Data.BreakerInfo.CurveFile = curveFile;
                foreach (KeyValuePair<string, string> layout in layouts) g.m_TagMap.SetStrVar(layout.Key, layout.Value);
                g.Settings.UseAlternateTags = useAlternateTags;

                // Records and nameplate data go only when the user declines to keep the nameplate.
                if (!bUserPreference)
                {   // if the nameplate data is not kept, the breaker is reset to generic as well...
                    {
                        // The rows' tags leave the map with them, so that a file read next fills
                        // the rows it makes.
                        foreach (PelneRix.TagMapRecord t in g.m_TagMap.Where(t => g.Data.m_ManualRecords.Contains(t.m_Parent as ManualRecordData) || g.Data.m_MultiMoldedCaseRecords.Contains(t.m_Parent as MultiMoldedCaseRecord)).ToList())
                            g.m_TagMap.Remove(t);
                        g.Data.m_ManualRecords.Clear();
                        g.Data.m_MultiMoldedCaseRecords.Clear();
                        g.Data.SetToGeneric();
                        g.Data.BreakerInfo.SetNameplateToDefault();
                    }
                }

                // Auto-save runs after every confirmed clear, whichever choice was made.
                g.AutoSave();
            }
            return bOk;
        }

        public void ResetCurve()
        {
            // Assumes every slot is filled, as the constructor does; ValidateMultiple below
            // tolerates nulls.
            foreach (TestElement element in TimingPuTests)
            {
                element.m_Band = "";
                element.m_PickupFactor = "";
            }
        }

        public void ValidateMultiple()
        {
            foreach (var element in TimingPuTests)
            {
                element?.ValidateMultiple();
            }
        }
    }

    /// <summary>
    /// Copies of the four elements for the alternate settings; CopyCommon fills them from the live
    /// elements in g.
    /// </summary>
    public class ElementGroup
    {
        public TestElement m_ShortTime = new TestElement(ELEMENTS.SHORT_TIME, true);
        public TestElement m_LongTime = new TestElement(ELEMENTS.LONG_TIME, true);
        public TestElement m_Inst = new TestElement(ELEMENTS.INSTANT, true);
        public TestElement m_GroundFault = new TestElement(ELEMENTS.GROUND_FAULT, true);

        public void CopyCommon()
        {
            m_LongTime.CopyCommon(g.LongTimeElement);
            m_ShortTime.CopyCommon(g.ShortTimeElement);
            m_Inst.CopyCommon(g.InstElement);
            m_GroundFault.CopyCommon(g.GroundElement);
        }
    }
}
