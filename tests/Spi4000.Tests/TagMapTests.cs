/*
 * Round-trips tag-map collections through results files and tag-map files. It checks the rules
 * that records keep: alternate names, a parent's suffix, decimals, reset and write-disabled
 * values, conditional names and ClearData's nameplate rule. Each test builds its own
 * TagMapCollection, fills its records, writes or loads a file in a fresh temporary folder, and
 * then compares the records. Tests that switch the static bUseAltTags on rely on Dispose to switch
 * it off again.
 */
using System;
using System.IO;
using PelneRix;
using PelneRix.Logging;

namespace Spi4000.Tests
{
    // Tag maps share the static TagMapRecord.s_tagMap and bUseAltTags, so tests that make records
    // run one at a time.
    [Collection("TagMap")]
    public class TagMapTests : IDisposable
    {
        /// <summary>
        /// Creates a new uniquely named folder for each test instance, which Dispose removes again.
        /// </summary>
        private readonly string m_Dir = Directory.CreateTempSubdirectory("tagmap").FullName;

        public void Dispose()
        {
            // Sets the default tags back so the next test in the collection does not inherit
            // alternate names.
            TagMapRecord.bUseAltTags = false;
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// The same round trip runs once for an XML results path and once for a CSV path.
        /// </summary>
        [Theory]
        [InlineData("run.pdbXml")]
        [InlineData("run.csv")]
        public void ResultsFileSavedAndReadBackKeepsNamesValuesAndDecimals(string fileName)
        {
            TagMapCollection map = new TagMapCollection();
            // With two decimals, 0.12345 comes back as 0.12, and the decimal count itself survives
            // the file.
            TagMapRecord time = new TagMapRecord("Trip Time", "TripTime", "Text5", map) { m_NumDecimals = 2 };
            TagMapRecord notes = new TagMapRecord("Notes", map);
            // The parent's suffix is appended to its children's names: ManTime becomes ManTime_2,
            // and the alternate MTime becomes MTime_2.
            TagMapParent row = new TagMapParent { m_Suffix = "_2" };
            TagMapRecord rowTime = new TagMapRecord("ManTime", "ManTime", "MTime", map, false, row);
            // This record is not written to the file, so after the clear and the read it holds its
            // reset value.
            TagMapRecord hidden = new TagMapRecord("Hidden", map) { m_WriteEnabled = false, m_ResetValue = "reset" };
            time.m_dValue = 0.12345;
            // The value contains a comma, quotes and a line break, which a CSV file has to quote
            // to keep in one field.
            notes.m_sValue = "first, \"quoted\"\nsecond line";
            rowTime.m_sValue = "7";
            hidden.m_sValue = "not saved";

            string path = Path.Combine(m_Dir, fileName);
            TagMapRecord.bUseAltTags = true;
            map.SaveToFile(path);
            Assert.Contains("MTime_2", File.ReadAllText(path));
            Assert.DoesNotContain("not saved", File.ReadAllText(path));

            // Read back with the default tags in use: the alternate names still find their records.
            TagMapRecord.bUseAltTags = false;
            // Empties every record, nameplate included, so any value seen afterwards came from the
            // file.
            map.ClearData(false);
            Assert.True(map.ReadFromFile(path));

            Assert.Equal(0.12, time.m_dValue);
            Assert.Equal(2, time.m_NumDecimals);
            Assert.Equal("first, \"quoted\"\nsecond line", notes.m_sValue);
            Assert.Equal("7", rowTime.m_sValue);
            Assert.Equal("reset", hidden.m_sValue);
            Assert.Equal("ManTime_2", rowTime.Name);
        }

        [Fact]
        public void TagMapFileSetsAlternateNamesDecimalsAndFormGuid()
        {
            TagMapCollection source = new TagMapCollection();
            new TagMapRecord("Current", "Current", "Amps", source) { m_NumDecimals = 3, m_ReadEmpty = false };
            new TagMapRecord("Ratio", source) { m_MapToString = "Out|NA|In" };
            string path = Path.Combine(m_Dir, "Default.PdbTm");
            // The file is built from another collection's own output. MakePdbVar ends each record
            // with ';', each ';' gets a line break after it, and a FormGUID line goes on top.
            File.WriteAllText(path, "FormGUID,FORM42;\r\n" + source.MakePdbVar(",").Replace(";", ";\r\n"));

            TagMapCollection map = new TagMapCollection();
            TagMapRecord current = new TagMapRecord("Current", map);
            TagMapRecord ratio = new TagMapRecord("Ratio", map);
            // LoadTagMap replaces the guid passed by reference with the file's FORM42.
            string guid = "OLD";
            map.LoadTagMap(path, ref guid);

            Assert.Equal("FORM42", guid);
            Assert.Equal("Amps", current.m_AlternateName);
            Assert.Equal(3, current.m_NumDecimals);
            Assert.False(current.m_ReadEmpty);
            // The '|'-separated m_MapToString comes back as a list of its three parts.
            Assert.Equal(new[] { "Out", "NA", "In" }, ratio.m_MapToStringList);
            // A tag with no decimals keeps its doubles whole (they are not rounded to 0 decimals).
            Assert.Null(ratio.m_NumDecimals);
            ratio.m_dValue = 1.5;
            Assert.Equal(1.5, ratio.m_dValue);
        }

        [Fact]
        public void ConditionalAlternateTagResolvesAndReadsBack()
        {
            TagMapCollection map = new TagMapCollection();
            TagMapRecord mode = new TagMapRecord("Settings Mode", "TestSettingsMode", "Button", map) { m_ResetValue = "AS_TESTED" };
            // With alternate tags on, the name depends on another record: when TestSettingsMode
            // holds AS_TESTED the name is Text1_1, otherwise Text2_1. The alternate record's
            // condition is the reverse, so the two records swap names.
            TagMapRecord sensor = new TagMapRecord("Sensor Rating", "SensorRating", "Text1_1", map) { m_MapToString = "TestSettingsMode==AS_TESTED?Text1_1:Text2_1" };
            TagMapRecord altSensor = new TagMapRecord("Alt Sensor Rating", "AltSensorRating", "Text2_1", map) { m_MapToString = "TestSettingsMode==AS_TESTED?Text2_1:Text1_1" };
            TagMapRecord.bUseAltTags = true;

            mode.m_sValue = "AS_TESTED";
            Assert.Equal("Text1_1", sensor.Name);
            mode.m_sValue = "AF_AL";
            Assert.Equal("Text2_1", sensor.Name);
            Assert.Equal("Text1_1", altSensor.Name);

            // Saved while mode is AF_AL, so 800 is written under Text2_1 and 1200 under Text1_1.
            sensor.m_sValue = "800";
            altSensor.m_sValue = "1200";
            string path = Path.Combine(m_Dir, "cond.pdbXml");
            map.SaveToFile(path);
            // The clear sets mode back to its reset value AS_TESTED, which gives the opposite
            // names. The read must still return each value to its own record and set mode back to
            // AF_AL.
            map.ClearData(false);
            map.ReadFromFile(path);

            Assert.Equal("AF_AL", mode.m_sValue);
            Assert.Equal("800", sensor.m_sValue);
            Assert.Equal("1200", altSensor.m_sValue);
        }

        [Fact]
        public void NumbersReadBackThroughTheOtherNumberType()
        {
            TagMapCollection map = new TagMapCollection();
            TagMapRecord rows = new TagMapRecord("Rows", map);
            // The int and the double are views of one value: a write through either reads back
            // through the other.
            rows.m_iValue = 5;
            Assert.Equal(5.0, rows.m_dValue);
            rows.m_dValue = 3.0;
            Assert.Equal(3, rows.m_iValue);
        }

        [Fact]
        public void ClearDataKeepsNameplateOnlyWhenAsked()
        {
            TagMapCollection map = new TagMapCollection();
            // The third argument marks this record as nameplate data.
            TagMapRecord maker = new TagMapRecord("Manufacturer", map, true);
            TagMapRecord result = new TagMapRecord("Result", map) { m_ResetValue = "0" };
            maker.m_sValue = "Acme";
            result.m_sValue = "5";

            // Keeps nameplate records and sets all other records to their reset values.
            map.ClearData(true);
            Assert.Equal("Acme", maker.m_sValue);
            Assert.Equal("0", result.m_sValue);

            map.ClearData(false);
            Assert.Equal("", maker.m_sValue);
        }
    }

    /// <summary>
    /// Checks shared library rules: how pass/fail results fold together, how numbers are parsed out
    /// of text, and how log files roll over.
    /// </summary>
    public class LibraryRulesTests
    {
        [Fact]
        public void PassFailFoldsFailOverPassOverBlank()
        {
            PFE row = PFE.Blank;
            // Update keeps the worse result: Blank is replaced by Pass, Pass by Fail, and a later
            // Pass does not lift a Fail.
            row.Update(PFE.Blank);
            Assert.Equal(PFE.Blank, row);
            row.Update(PFE.Pass);
            Assert.Equal(PFE.Pass, row);
            row.Update(PFE.Fail);
            row.Update(PFE.Pass);
            Assert.Equal(PFE.Fail, row);
        }

        [Fact]
        public void NumbersAreParsedOutOfTextWithUnits()
        {
            // Letters before the number are stripped.
            Assert.Equal(4000, mg.DoubleTryParseStrip("A4000"));
            // Two version-like strings must not parse to the same number.
            Assert.NotEqual(mg.DoubleTryParseStrip("1.10.2"), mg.DoubleTryParseStrip("1.10.3"));
            Assert.Equal("ms", mg.RemoveNumber("500 ms").Trim());
            // A k prefix scales by a thousand, so 1.2 kA gives 1200.
            Assert.Equal(1200, mg.DoubleTryParseUnits("1.2 kA"));
            Assert.Equal(800, mg.DoubleTryParseUnits("800 A"));
            Assert.Equal(0, mg.IntTryParse("Off"));
        }

        [Fact]
        public void LogRollsOverAtItsSize()
        {
            string dir = Directory.CreateTempSubdirectory("log").FullName;
            // The size limit is 100 with 3 files kept. Twenty lines pass the limit several times,
            // but only the current file and two rolled files remain.
            Logger logger = new Logger(null, false, dir, "Logs", "spilog.txt", 100, 3);
            for (int i = 0; i < 20; i++)
            {
                logger.Log($"line {i:D2} of the log...");
            }

            string logs = Path.Combine(dir, "Logs");
            Assert.Equal(new[] { "spilog.1.txt", "spilog.2.txt", "spilog.txt" },
                Array.ConvertAll(Directory.GetFiles(logs), f => Path.GetFileName(f)).OrderBy(f => f));
            Assert.EndsWith("line 19 of the log..." + Environment.NewLine, File.ReadAllText(Path.Combine(logs, "spilog.txt")));
            // A rolled file stops soon after it passes 100 bytes, rather than growing with every
            // line.
            Assert.True(new FileInfo(Path.Combine(logs, "spilog.1.txt")).Length < 130);
            Directory.Delete(dir, true);
        }
    }
}
