using System;
using System.IO;
using PelneRix;
using Spi4000App;

namespace Spi4000.Tests
{
    // g.AutoSave writes under App.AppDataPath, and App is a WPF Application, so the work is saved
    // here as File > Save writes it (g.m_TagMap.SaveToFile) and read back as File > Open and the
    // start read it (g.ReadFile).
    [Collection("TagMap")]
    public class AutoSaveTests : IDisposable
    {
        private readonly string m_Dir = Directory.CreateTempSubdirectory("autosave").FullName;

        public void Dispose()
        {
            ClearMoldedCaseRows();
            Directory.Delete(m_Dir, true);
        }

        // As a clear that does not keep the nameplate does (SpiModel.ClearData): the molded case
        // rows go, and their tags with them.
        private static void ClearMoldedCaseRows()
        {
            MultiMoldedCaseCollection records = g.Data.m_MultiMoldedCaseRecords;
            foreach (TagMapRecord t in g.m_TagMap.Where(t => records.Contains(t.m_Parent as MultiMoldedCaseRecord)).ToList())
                g.m_TagMap.Remove(t);
            records.Clear();
        }

        [Fact]
        public void SavedWorkReadBackRestoresBreakerAndResults()
        {
            // A breaker picked from a curve file on Home; its script is not there, so no curve is run.
            string path = Path.Combine(m_Dir, "work.pdbXml");
            BreakerInfoClass breaker = g.Data.BreakerInfo;
            breaker.BreakerSource = SourceEnum.SCRIPT;
            breaker.BreakerType = BreakerInfoClass.TypeEnum.MOLDED_CASE;
            breaker.CurveFile = Path.Combine(m_Dir, "Acme SS-400.vb");
            breaker.Manufacturer = "Acme";
            breaker.Model = "SS-400";
            g.LongTimeElement.Records[1].Phase[0].AfAl[0].fValue = 12.5;
            g.m_TagMap.SaveToFile(path);

            breaker.BreakerType = BreakerInfoClass.TypeEnum.GENERIC;
            breaker.Manufacturer = "";
            breaker.Model = "";
            g.LongTimeElement.Records[1].Phase[0].AfAl[0].fValue = 0;
            g.ReadFile(path);

            Assert.Equal(SourceEnum.SCRIPT, breaker.BreakerSource);
            Assert.Equal(BreakerInfoClass.TypeEnum.MOLDED_CASE, breaker.BreakerType);
            Assert.Equal("Acme", breaker.Manufacturer);
            Assert.Equal("SS-400", breaker.Model);
            Assert.Equal(12.5, g.LongTimeElement.Records[1].Phase[0].AfAl[0].fValue);
        }

        [Fact]
        public void ManualRowsOfTheFileAreMadeAndFilled()
        {
            // A file from a session with two more manual rows than this one.
            int rows = g.Data.m_ManualRecords.Count + 2;
            string path = Path.Combine(m_Dir, "manual.pdbXml");
            File.WriteAllText(path, "<PowerDBXML><Field Name=\"Manual__NumRows\">" + rows + "</Field>" +
                "<Field Name=\"Manual__Current_" + rows + "\">250</Field></PowerDBXML>");

            g.ReadFile(path);

            Assert.Equal(rows, g.Data.m_ManualRecords.Count);
            Assert.Equal(250, g.Data.m_ManualRecords[rows - 1].m_Current);
        }

        [Fact]
        public void HeaderValuesAreReadBeforeTheHeaderFormIsDrawn()
        {
            string path = Path.Combine(m_Dir, "header.pdbXml");
            File.WriteAllText(path, "<PowerDBXML><Field Name=\"Substation\">North</Field><Field Name=\"JobNum\">J-7</Field></PowerDBXML>");

            g.ReadFile(path);

            Assert.Equal("North", g.m_TagMap.FindTag("Substation").m_sValue);
            Assert.Equal("J-7", g.m_TagMap.FindTag("JobNum").m_sValue);
        }

        [Fact]
        public void MoldedCaseRowsReadAgainAfterAClearTakeTheFileValues()
        {
            string path = Path.Combine(m_Dir, "mc.pdbXml");
            File.WriteAllText(path, "<PowerDBXML><Field Name=\"Mc__NumRows\">2</Field><Field Name=\"Mc__Id_2\">Feeder</Field></PowerDBXML>");
            g.ReadFile(path);
            ClearMoldedCaseRows();

            g.ReadFile(path);

            Assert.Equal(2, g.Data.m_MultiMoldedCaseRecords.Count);
            Assert.Equal("Feeder", g.Data.m_MultiMoldedCaseRecords[1].m_BreakerIdentification);
        }
    }
}
