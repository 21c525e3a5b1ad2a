using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spi4000App;

namespace Spi4000.Tests
{
    // The script options are parsed into g's elements, and g fills TagMapRecord.s_tagMap when it
    // starts, so these run with the other tag-map tests.
    [Collection("TagMap")]
    public class CurveTests
    {
        [Fact]
        public void TripTimeIsInterpolatedLogLogOnTheBand()
        {
            List<CurvePoint> band = new List<CurvePoint> { new CurvePoint(1, 100), new CurvePoint(10, 1) };

            // Halfway between 1 and 10 on a log axis is halfway between 100 and 1.
            Assert.Equal(10, CurveHelper.TimeFromCurrent(band, Math.Sqrt(10)), 6);
            // Beyond the last point of the band there is no trip time.
            Assert.Equal(0, CurveHelper.TimeFromCurrent(band, 20));
            // At the first point its own time, and below it, under the band, none.
            Assert.Equal(100, CurveHelper.TimeFromCurrent(band, 1));
            Assert.Equal(0, CurveHelper.TimeFromCurrent(band, 0.5));
        }

        [Fact]
        public void ScriptOptionStringsBecomePickLists()
        {
            TestElement st = g.ShortTimeElement;

            // Range form: a step with tenths gives one decimal and a blank setting takes the default.
            st.m_PickupFactor = "";
            CurveHelper.ParseParm(ELEMENTS.SHORT_TIME, "min:1.5,max:3,step:0.5,default:2", true);
            Assert.Equal(new List<string> { "1.5", "2.0", "2.5", "3.0" }, st.m_PickupFactorList);
            Assert.Equal("2", st.m_PickupFactor);

            // A decimals option is kept, so quarter steps are not rounded to tenths.
            CurveHelper.ParseParm(ELEMENTS.SHORT_TIME, "min:0.5,max:1,step:0.25,decimals:2", true);
            Assert.Equal(new List<string> { "0.50", "0.75", "1.00" }, st.m_PickupFactorList);

            // Values form: the list as written, and a setting already made is kept.
            st.m_PickupFactor = "4";
            CurveHelper.ParseParm(ELEMENTS.SHORT_TIME, "default:2,Values:2,4,6", true);
            Assert.Equal(new List<string> { "2", "4", "6" }, st.m_PickupFactorList);
            Assert.Equal("4", st.m_PickupFactor);
        }

        [Fact]
        public void PickupNotInTheListBecomesTheNearest()
        {
            OPdbPickupData pickups = new OPdbPickupData();
            pickups.m_DiscreteData.Add(new OPdbDiscreteData(1, -10, 10));
            pickups.m_DiscreteData.Add(new OPdbDiscreteData(2, -10, 10));
            pickups.m_DiscreteData.Add(new OPdbDiscreteData(3, -10, 10));
            float fPickup = 2.8f;

            Assert.False(pickups.GetToleranceForPickup(ref fPickup, out _, out _));
            Assert.Equal(3f, fPickup);
        }

        [Fact]
        public void LogLineFollowsItsSlopeThroughItsPoint()
        {
            LogLine line = new LogLine(-2, 1, 100);

            Assert.Equal(1, line.FofX(10), 9);
            Assert.Equal(10000, line.FofX(0.1), 6);
        }

        [Fact]
        public void CurveFilesOfAFolderBecomePickerRecords()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CurveTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.vb"),
                    "' Manufacturer: Maker\n' Family: Fam\n' Model: M1\n' Type: MoldedCase\nSub GetSettings\n' Model: not header\nEnd Sub\n");
                File.WriteAllText(Path.Combine(dir, "Plain.vb"), "Sub GetSettings\nEnd Sub\n");
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "' Model: ignored\n");

                CurveFileList list = new CurveFileList(dir);

                Assert.Equal(2, list.m_PickList.Count);
                var a = list.m_PickList.Single(r => r.m_Col1 == "Maker");
                Assert.Equal(new[] { "Fam", "M1", "MoldedCase" }, new[] { a.m_Col2, a.m_Col3, a.m_Extra });
                Assert.Equal(Path.Combine(dir, "a.vb"), ((CurveFileInfo)a.m_Obj).m_FilePath);
                // Without a header the model is the file name and the type solid state.
                var plain = list.m_PickList.Single(r => r.m_Col1 == "");
                Assert.Equal(new[] { "Plain", "SolidState" }, new[] { plain.m_Col3, plain.m_Extra });
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
