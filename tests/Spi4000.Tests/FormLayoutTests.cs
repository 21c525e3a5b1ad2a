/*
 * Parses a stored form layout into table fields and checks that writing it back gives the same
 * text. The text-file tests check that LocalTextFileInfo detects the column separator, the header
 * count, the first line and the line count.
 */
using System.IO;
using System.Linq;
using PelneRix;
using PelneRix.CustomFileExplorer;

namespace Spi4000.Tests
{
    public class FormLayoutTests
    {
        // A form layout as the table editor stores it: a spacing line, then one field a line.
        private const string Layout =
            "Spacing:4\n" +
            "No|1|LABEL||||||Ambient Temp:\n" +
            "No|.7|TEXT|AmbientTemp|||||\n" +
            "No|.3|PICKER|CorF|0,0,0,1||BLUE||°C,°F\n" +
            "YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CUBICLE AND RACKING DEVICES\n" +
            "No|1|CHECKBOX|CubicleRackDevInspected|1,1,1,1|||CENTER|\n" +
            "No|1|PICKER|CubicleRackDevCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
            "YES|1|DIVIDER|||MAROON|||\n";

        [Fact]
        public void LayoutParsesIntoRowsAndWritesBackUnchanged()
        {
            // The layout is parsed with CRLF line ends and written back with LF, so the check
            // covers the fields and not the line ends.
            PdbTable table = PdbTable.Parse(Layout.Replace("\n", "\r\n"));

            Assert.Equal(4, table.RowSpacing);
            // A YES field starts a new row: three fields on row 1, YES at the fourth opens row 2
            // for three fields, and the YES divider opens row 3.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 3 }, table.Select(f => f.m_Row));
            PdbTableDef picker = table[2];
            Assert.Equal(("PICKER", "CorF", "BLUE", "°C,°F"), (picker.m_BaseFieldType, picker.m_TagName, picker._FgColor, picker.m_Text));
            Assert.True(table[6].IsDivider() && table[6].m_bNewRow);

            // The table editor writes the layout back this way (PdbTableEditor.SaveToString).
            string written = "Spacing:" + table.RowSpacing.ToString() + "\n" + string.Concat(table.Select(f => f.ToString() + "\n"));
            // The trailing space after GetVar(ConditionList) must also come back from the field's
            // ToString.
            Assert.Equal(Layout, written);
        }

        [Theory]
        [InlineData("Name;Value\r\nSubstation;North\r\nPosition;3\r\n", ';', 1, 3)]
        [InlineData("1\t2.5\t3\n4\t5\t6\n", '\t', 0, 2)]
        public void TextFileSeparatorHeaderAndLineCount(string text, char sep, int headerCount, int lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            try
            {
                LocalTextFileInfo info = new LocalTextFileInfo(new FileInfo(path));

                Assert.Equal(sep, info.SepIs);
                Assert.Equal(headerCount, info.HeaderCount);
                // Header is the first line without its CR, even when HeaderCount is 0, as in the
                // tab case.
                Assert.Equal(text.Split('\n')[0].TrimEnd('\r'), info.Header);
                // In the semicolon case the count of 3 includes the header line.
                Assert.Equal(lines, info.NumberOfLines);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
