using System.Globalization;
using PelneRix;
using Spi4000App;

namespace Spi4000.Tests
{
    // The records join the shared g.m_TagMap and TagMapRecord statics, so these tests run one at a
    // time with the other tag-map tests.
    [Collection("TagMap")]
    public class ResistanceAndMoldedCaseTests
    {
        [Fact]
        public void InsulationReadingIsCorrectedTo20CByTheTableAndItsResultReadBack()
        {
            // On a Windows set to German ("," decimals) the table is read as the program starts.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                g.m_TempLookup = new TempLookupCollection();
                CorrectAndJudgeInsulation();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static void CorrectAndJudgeInsulation()
        {
            InsulationResistanceData ir = new InsulationResistanceData();
            ir.m_Record[(int)InsulationResistance.CrType.PH_FRAME].m_Phase[1].m_ReadingTag.m_sValue = "250";

            // 30 °C is a row of the table (K 1.58); 32.5 °C lies half way to the 35 °C row (K 2.00).
            ir.EquipementTemperature = 30;
            ir.UpdateTemperatureCorrection();
            Assert.Equal((1.58).ToString("F3"), ir.TcfStr);
            Assert.Equal((395.0).ToString("F3"), ir.GetReading20(InsulationResistance.CrType.PH_FRAME, 1));
            Assert.Equal("", ir.GetReading20(InsulationResistance.CrType.PH_PH, 0));

            ir.EquipementTemperature = 32.5;
            ir.UpdateTemperatureCorrection();
            Assert.Equal((447.5).ToString("F3"), ir.GetReading20(InsulationResistance.CrType.PH_FRAME, 1));
            Assert.False(ir.IsEmpty());

            // The result is stored by name; nothing chosen or an unknown name reads Blank.
            Assert.Equal(PFE.Blank, ir.PhFramePassFailEnum);
            ir.m_PhFramePfeTag.m_sValue = PFE.Fail.ToString();
            Assert.Equal(PFE.Fail, ir.PhFramePassFailEnum);
            ir.m_PhFramePfeTag.m_sValue = "Bad";
            Assert.Equal(PFE.Blank, ir.PhFramePassFailEnum);

            // Clear data empties the readings (and so, on the next correction, their 20 °C values)
            // and keeps the unit in megohms.
            ir.m_IrUnit = "G";
            ir.Clear();
            ir.UpdateTemperatureCorrection();
            Assert.True(ir.IsEmpty());
            Assert.Equal("", ir.GetReading20(InsulationResistance.CrType.PH_FRAME, 1));
            Assert.Equal("M", ir.m_IrUnit);
        }

        [Fact]
        public void InsulationUnitAndCommentsComeBackFromTheirOwnPowerDbFields()
        {
            InsulationResistanceData ir = new InsulationResistanceData();
            TagMapCollection map = new TagMapCollection { ir.m_IrUnitTag, ir.m_CommentsTag };
            ir.m_IrUnit = "G";
            ir.m_Comments = "Dry";

            // The form keeps one value a field, the last one sent to it.
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> field in PdbFormTagEditor.TagsToSend(map, false))
                form[field.Key] = field.Value;

            ir.m_IrUnit = "M";
            ir.m_Comments = "";
            PdbFormTagEditor.TakeValues(map, false, name => form.TryGetValue(name, out string value) ? value : null);
            Assert.Equal("G", ir.m_IrUnit);
            Assert.Equal("Dry", ir.m_Comments);
        }

        [Fact]
        public void ContactResistanceResultIsReadBackAndClearDataEmptiesIt()
        {
            ContactResistanceData cr = new ContactResistanceData();
            Assert.True(cr.IsEmpty());
            Assert.Equal(PFE.Blank, cr.CrPassFailEnum);

            cr.m_BTag.m_sValue = "85";
            cr.m_CrUnit = "mV";
            cr.m_CrPfeTag.m_sValue = PFE.Pass.ToString();
            Assert.False(cr.IsEmpty());
            Assert.Equal(PFE.Pass, cr.CrPassFailEnum);

            cr.Clear();
            Assert.True(cr.IsEmpty());
            Assert.Equal(PFE.Blank, cr.CrPassFailEnum);
            Assert.Equal("µΩ", cr.m_CrUnit);
        }

        [Fact]
        public void MoldedCaseTripTimeAndInstantaneousCurrentAreJudgedAgainstTheirLimits()
        {
            MultiMoldedCaseCollection records = new MultiMoldedCaseCollection();
            MultiMoldedCaseRecord breaker = records.NewRecord();
            records.Refresh();
            Assert.Equal(1, g.Data.m_MoldedCaseNumRows);

            // The nameplate as a saved job brings it back: time limits 10 ms to 50 ms and an
            // instantaneous rating of 800 A, judged within the default -10 % / +10 %.
            g.m_TagMap.FindTag("Mc__Min_1", false).m_dValue = 0.01;
            g.m_TagMap.FindTag("Mc__Max_1", false).m_dValue = 0.05;
            g.m_TagMap.FindTag("Mc__Inst_1", false).m_sValue = "800";
            Assert.Equal(-10, breaker.m_InstMinTolerance);
            Assert.Equal(10, breaker.m_InstMaxTolerance);

            // Phase A trips inside both limits, at their edges; phase B outside; phase C untested.
            breaker.m_PerPhase[0].m_TripTime.value = 0.05;
            breaker.m_PerPhase[0].m_InstAmps.value = 720;
            breaker.m_PerPhase[1].m_TripTime.value = 0.06;
            breaker.m_PerPhase[1].m_InstAmps.value = 881;
            records.UpdatePassFail();

            Assert.Equal(PFE.Pass, breaker.m_PerPhase[0].m_TripTime.m_Pfe);
            Assert.Equal(PFE.Pass, breaker.m_PerPhase[0].m_InstAmps.m_Pfe);
            Assert.Equal(PFE.Pass, breaker.m_PerPhase[0].m_Pfe);
            Assert.Equal(PFE.Fail, breaker.m_PerPhase[1].m_TripTime.m_Pfe);
            Assert.Equal(PFE.Fail, breaker.m_PerPhase[1].m_InstAmps.m_Pfe);
            Assert.Equal("Red", breaker.m_PerPhase[1].m_TripTime.Color);
            Assert.Equal(PFE.Blank, breaker.m_PerPhase[2].m_Pfe);
            Assert.Equal(PFE.Fail, breaker.m_Pfe);

            // Clearing a phase clears its results at the next judgement.
            breaker.m_PerPhase[1].Clear();
            records.UpdatePassFail();
            Assert.Equal(PFE.Blank, breaker.m_PerPhase[1].m_Pfe);
            Assert.Equal(PFE.Pass, breaker.m_Pfe);
        }

        [Theory]
        [InlineData(true, 0.1, PFE.Pass)]
        [InlineData(true, 0.12, PFE.Fail)]
        [InlineData(false, 0.12, PFE.Pass)]
        public void ManualRecordIsJudgedAgainstItsMinAndMax(bool isTiming, double time, PFE expected)
        {
            ManualRecordData r = new ManualRecordData();
            r.m_IsTiming = isTiming;
            r.m_Time = time;
            r.m_Current = 150;
            Assert.Equal(PFE.Blank, r.PassFailEnum);

            // Timing records judge the time against 50 to 100 ms, pickup records the current
            // against 100 to 200 A.
            r.m_Min = isTiming ? 0.05 : 100;
            r.m_Max = isTiming ? 0.1 : 200;
            Assert.Equal(expected, r.PassFailEnum);
        }
    }
}
