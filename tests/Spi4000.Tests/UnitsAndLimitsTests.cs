/*
 * Tests unit parsing and formatting, unit lists, a test record's limits and pass/fail, and the
 * temperature factor, all through the static g and its Data and Settings. The constructor fixes
 * the culture and the time display before each test. Tests that change BreakerInfo put the old
 * values back in finally blocks, because every later test sees the same objects. The cycle values
 * work out to 60 cycles per second: 3 cy reads as 0.05 s, and 0.25 s shows as 15 cy.
 */
using System.Collections.Generic;
using System.Globalization;
using Spi4000App;

namespace Spi4000.Tests
{
    /// <summary>
    /// Values with units, a test record's limits and pass/fail, and the temperature correction,
    /// through g and the program's data classes. g fills TagMapRecord.s_tagMap when it starts, so
    /// these share the tag-map tests' collection.
    /// </summary>
    [Collection("TagMap")]
    public class UnitsAndLimitsTests
    {
        public UnitsAndLimitsTests()
        {
            // Invariant culture makes ',' the group separator and '.' the decimal point, which
            // expected strings such as 1,234.5 and 1,235 A rely on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // xUnit makes a new instance for each test, so this line undoes any earlier test that
            // switched the display to cycles.
            g.Settings.IsTimeCycles = false;
        }

        [Fact]
        public void ParseWithUnit_GivesSecondsOrAmpsAndTheUnit()
        {
            string unit;
            // Times come back in seconds whatever unit was typed, so 50 ms gives 0.05.
            Assert.Equal(0.05, g.ParseWithUnit("50 ms", out unit), 9);
            Assert.Equal("ms", unit);
            Assert.Equal(0.05, g.ParseWithUnit("3cy", out unit), 9);
            Assert.Equal("cy", unit);
            // The unit is returned in its usual spelling, kA, not as it was typed.
            Assert.Equal(2000, g.ParseWithUnit("2 KA", out unit), 9);
            Assert.Equal("kA", unit);
            Assert.Equal(1234.5, g.ParseWithUnit("1,234.5", out unit), 9);
            Assert.Equal("", unit);
            // Text without a number gives 0.
            Assert.Equal(0, g.ParseWithUnit("fast", out unit));
        }

        [Fact]
        public void TimeAndCurrent_ShowInTheUnitGivenOrSet_AndParseBack()
        {
            Assert.Equal("50 ms", g.TimeAndUnit(0.05, "ms"));
            Assert.Equal("0.25 s", g.TimeAndUnit(0.25));
            g.Settings.IsTimeCycles = true;
            Assert.Equal("15 cy", g.TimeAndUnit(0.25));
            // 1234.6 shows as whole amps with a group separator, while 800 keeps one decimal.
            Assert.Equal("1,235 A", g.CurrentAndUnitStr(1234.6));
            Assert.Equal("800.0 A", g.CurrentAndUnitStr(800));
            Assert.Equal("1.5 kA", g.CurrentAndUnitStr(1500, "kA"));
            // Reading the formatted text back gives the rounded 1235, not 1234.6.
            Assert.Equal(1235, g.ParseWithUnit(g.CurrentAndUnitStr(1234.6)), 9);
            // Cycles are still on, so 0.25 s goes out as 15 cy and comes back as 0.25 s.
            Assert.Equal(0.25, g.ParseWithUnit(g.TimeAndUnit(0.25)), 9);
        }

        [Fact]
        public void ValidateValue_StoresAValueInRangeWithItsUnit()
        {
            double target = 60;
            // The typed unit is applied before the range check: 2 kA is 2000, which lies inside 0
            // to 40000.
            Assert.True(g.ValidateValue("2 kA", 0, 40000, ref target));
            Assert.Equal(2000, target);
            Assert.True(g.ValidateValue("0.5 %", 0.1, 10, ref target, "F1"));
            Assert.Equal(0.5, target);
        }

        [Fact]
        public void LineFrequency_ReadsAsTheInstrumentsValue()
        {
            Assert.Equal(g.spiInterface.LineFreq, g.Settings.dLineFreq);
        }

        [Fact]
        public void UnitList_ConvertsIntoItsBaseUnit()
        {
            // The text after '|' is a range, and this list's base unit is cycles.
            UnitListClass cycles = new UnitListClass(g.CycleBasedUnits + "|8:3000");
            Assert.Equal("cy", cycles.m_Unit);
            // The value typed in the given unit comes back in the base unit, while m_Unit becomes
            // the given unit: 500 ms is 0.5 s, and 0.5 × 60 is 30 cy.
            Assert.Equal(30, cycles.SetUnitAndConvert("ms", 500), 9);
            Assert.Equal("ms", cycles.m_Unit);
            Assert.Equal(60, cycles.SetUnitAndConvert("s", 1), 9);

            UnitListClass amps = new UnitListClass("kA/A|100:40000");
            Assert.Equal("A", amps.m_Unit);
            Assert.Equal(2000, amps.SetUnitAndConvert("kA", 2), 9);

            UnitListClass seconds = new UnitListClass("s:1:1/ms/cy|2:3000");
            // 6 cy at 60 cycles per second is 0.1 s.
            Assert.Equal(0.1, seconds.SetUnitAndConvert("cy", 6), 9);
        }

        [Fact]
        public void PickupRecord_LimitsFollowTheElementTolerances()
        {
            // g.Data is shared, so the breaker source is saved here and put back in finally.
            SourceEnum source = g.Data.BreakerInfo.BreakerSource;
            try
            {
                g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                TestElement element = new TestElement(ELEMENTS.SHORT_TIME, true);
                element.m_ePickupMode = PICKUP_MODE.AMPS;
                element.m_PickupFactor = "800";
                element.MinPuTol = -20;
                element.MaxPuTol = 5;
                // The pickup limits come from percent tolerances on 800 A: 800 × (1 − 0.20) = 640
                // and 800 × (1 + 0.05) = 840. Both ends pass, and NaN fails.
                TestRecord pickup = new TestRecord(false, 0, element);

                Assert.Equal(800, pickup.Current, 9);
                Assert.Equal(640, pickup.Min, 9);
                Assert.Equal(840, pickup.Max, 9);
                Assert.True(pickup.IsPass(640));
                Assert.True(pickup.IsPass(840));
                Assert.False(pickup.IsPass(850));
                Assert.False(pickup.IsPass(double.NaN));
                Assert.Equal(PelneRix.PFE.Pass, pickup.PassFailEnum);
            }
            finally
            {
                g.Data.BreakerInfo.BreakerSource = source;
            }
        }

        [Fact]
        public void TimingRecord_LimitsComeFromTheTripCurvesAtItsCurrent()
        {
            BreakerInfoClass bi = g.Data.BreakerInfo;
            SourceEnum source = bi.BreakerSource;
            List<CurvePoint> min = bi.MinICurve, max = bi.MaxICurve;
            try
            {
                bi.BreakerSource = SourceEnum.SCRIPT;
                // These are two-point curves. At 1200 A, halfway between 600 and 2400 on a log
                // scale, the expected limits fit log-log interpolation: 100 × (25/100)^0.5 = 50
                // and 200 × (50/200)^0.5 = 100.
                bi.MinICurve = new List<CurvePoint> { new CurvePoint(600, 100), new CurvePoint(2400, 25) };
                bi.MaxICurve = new List<CurvePoint> { new CurvePoint(600, 200), new CurvePoint(2400, 50) };
                TestElement element = new TestElement(ELEMENTS.SHORT_TIME, true);
                element.m_ePickupMode = PICKUP_MODE.AMPS;
                element.m_PickupFactor = "800";
                TestRecord timing = new TestRecord(true, 1, element);

                Assert.Equal(1200, timing.Current, 9);   // 150 % of the 800 A pickup
                Assert.Equal(50, timing.Min, 6);
                Assert.Equal(100, timing.Max, 6);
                Assert.True(timing.IsPass(75));
                Assert.False(timing.IsPass(120));
            }
            finally
            {
                bi.BreakerSource = source;
                bi.MinICurve = min;
                bi.MaxICurve = max;
            }
        }

        [Fact]
        public void GenericRecords_UseEnteredLimitsOrTenPercentOfPickup()
        {
            SourceEnum source = g.Data.BreakerInfo.BreakerSource;
            try
            {
                // With generic data, the pickup band is ±10 % of 100 A, so 90 to 110.
                g.Data.BreakerInfo.BreakerSource = SourceEnum.GENERIC;
                TestElement element = new TestElement(ELEMENTS.GROUND_FAULT, true);
                element.m_ePickupMode = PICKUP_MODE.AMPS;
                element.m_PickupFactor = "100";

                TestRecord pickup = new TestRecord(false, 0, element);
                Assert.Equal(90, pickup.Min, 9);
                Assert.Equal(110, pickup.Max, 9);

                TestRecord timing = new TestRecord(true, 1, element);
                // The timing record starts with no limits of its own, so it stays Blank until
                // limits and a time are set.
                Assert.Equal(PelneRix.PFE.Blank, timing.PassFailEnum);
                timing.Min = 0.1;
                timing.Max = 0.5;
                timing.Time = 0.3;
                Assert.Equal(PelneRix.PFE.Pass, timing.PassFailEnum);
                timing.Time = 0.6;
                Assert.Equal(PelneRix.PFE.Fail, timing.PassFailEnum);
                Assert.Equal("0.1 s", timing.MinStr);
            }
            finally
            {
                g.Data.BreakerInfo.BreakerSource = source;
            }
        }

        [Fact]
        public void TemperatureCorrection_InterpolatesTheTable()
        {
            // 20 gives exactly 1.0, while 22.5 falls between table entries and is interpolated.
            Assert.Equal(1.0, g.m_TempLookup.GetK(20), 9);
            Assert.Equal(1.125, g.m_TempLookup.GetK(22.5), 9);
            Assert.Equal(0.40, g.m_TempLookup.GetK(-5), 9);
            Assert.Equal(1.0, g.m_TempLookup.GetK(120), 9);
        }
    }
}
