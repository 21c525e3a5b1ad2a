using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spi4000App;

namespace Spi4000.Tests
{
    public class CurveTests
    {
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
