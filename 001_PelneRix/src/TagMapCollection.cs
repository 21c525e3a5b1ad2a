using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PelneRix
{
    /// <summary>
    /// The records of a tag map. A record joins its map when it is made, and every record added
    /// to any map is also put in TagMapRecord.s_tagMap, where conditional alternate tags look up
    /// the record their condition names.
    /// </summary>
    public class TagMapCollection : Collection<TagMapRecord>
    {
        private const string FormGuidKey = "FormGUID";
        private const string CsvHeader = "Name,Value";

        /// <summary>
        /// The PowerDB form the results belong to; written into .pdbXml files.
        /// </summary>
        public string FormGUID { get; set; } = "";

        protected override void InsertItem(int index, TagMapRecord item)
        {
            base.InsertItem(index, item);
            TagMapRecord.s_tagMap.Add(item);
        }

        protected override void RemoveItem(int index)
        {
            TagMapRecord.s_tagMap.Remove(this[index]);
            base.RemoveItem(index);
        }

        /// <summary>
        /// The first record with this default name, or with this Name (the label in use, suffix
        /// included) when bDefaultName is false. Null when there is none.
        /// </summary>
        public TagMapRecord FindTag(string name, bool bDefaultName = true)
        {
            return this.FirstOrDefault(r => (bDefaultName ? r.m_DefaultName : r.Name) == name);
        }

        public void SetStrVar(string tag, string value)
        {
            TagMapRecord record = FindTag(tag);
            if (record != null) record.m_sValue = value;
        }

        /// <summary>
        /// Sets every record back to its reset value; with keepNameplate the nameplate records keep
        /// theirs.
        /// </summary>
        public void ClearData(bool keepNameplate)
        {
            foreach (TagMapRecord record in this)
            {
                if (!keepNameplate || !record.m_NameplateData) record.Clear();
            }
        }

        public void ClearAlternateMap()
        {
            foreach (TagMapRecord record in this) record.m_AlternateName = "";
        }

        public void SetAllDirty()
        {
            foreach (TagMapRecord record in this) record.m_bDirty = true;
        }

        public void SetAllClean()
        {
            foreach (TagMapRecord record in this) record.m_bDirty = false;
        }

        /// <summary>
        /// The map's definitions as one text: TagMapRecord.ToString for each default name, each
        /// ending in ';'. LoadFromPdbVar reads it back.
        /// </summary>
        public string MakePdbVar(string seperator)
        {
            StringBuilder sb = new StringBuilder();
            HashSet<string> done = new HashSet<string>();
            foreach (TagMapRecord record in this)
            {
                if (done.Add(record.m_DefaultName)) sb.Append(record.ToString(seperator));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies each ';'-ended definition to every record with the default name it starts with.
        /// Definitions of names the map does not hold are skipped.
        /// </summary>
        public void LoadFromPdbVar(string text, char seperator)
        {
            foreach (string piece in text.Split(';'))
            {
                string line = piece.Trim('\r', '\n');
                if (line == "") continue;
                string name = line.Split(seperator)[0];
                foreach (TagMapRecord record in this.Where(r => r.m_DefaultName == name))
                {
                    record.Parse(line, seperator);
                }
            }
        }

        /// <summary>
        /// Reads a tag-map file (.PdbTm): an entry "FormGUID,guid;" and one TagMapRecord.ToString
        /// entry (comma separated, ending in ';') for each tag, one a line. A missing file changes
        /// nothing; formGuid changes only when the file names a form.
        /// </summary>
        public void LoadTagMap(string path, ref string formGuid)
        {
            if (!File.Exists(path)) return;
            string text = File.ReadAllText(path);
            foreach (string piece in text.Split(';'))
            {
                string[] fields = piece.Trim('\r', '\n').Split(',');
                if (fields[0] == FormGuidKey && fields.Length > 1 && fields[1] != "")
                {
                    formGuid = fields[1];
                    FormGUID = formGuid;
                }
            }
            LoadFromPdbVar(text, ',');
        }

        /// <summary>
        /// Writes the results: a .csv file (see SaveToCsv) or, for any other extension, a PowerDB
        /// XML file of Field elements under the label in use (Name).
        /// </summary>
        public void SaveToFile(string path)
        {
            if (IsCsv(path))
            {
                SaveToCsv(path);
                return;
            }
            XElement root = new XElement("PowerDBXML", new XAttribute(FormGuidKey, FormGUID ?? ""),
                RecordsToWrite().Select(r => new XElement("Field", new XAttribute("Name", r.Name), r.m_sValue)));
            root.Save(path);
        }

        /// <summary>
        /// Reads back a file written by SaveToFile into the records; false when there is no such
        /// file.
        /// </summary>
        public bool ReadFromFile(string path)
        {
            if (!File.Exists(path)) return false;
            if (IsCsv(path))
            {
                ReadFromCsv(path);
                return true;
            }
            XElement root = XElement.Load(path, LoadOptions.PreserveWhitespace);
            FormGUID = (string)root.Attribute(FormGuidKey) ?? FormGUID;
            ReadPairs(root.Elements("Field").Select(e => new KeyValuePair<string, string>((string)e.Attribute("Name"), e.Value)));
            return true;
        }

        /// <summary>
        /// Writes a "Name,Value" header and one name and value line for each record that is written.
        /// </summary>
        public void SaveToCsv(string path)
        {
            StringBuilder sb = new StringBuilder(CsvHeader + "\r\n");
            foreach (TagMapRecord record in RecordsToWrite())
            {
                sb.Append(CsvField(record.Name) + "," + CsvField(record.m_sValue) + "\r\n");
            }
            File.WriteAllText(path, sb.ToString());
        }

        public void ReadFromCsv(string path)
        {
            List<List<string>> rows = ParseCsv(File.ReadAllText(path));
            if (rows.Count > 0 && string.Join(",", rows[0]) == CsvHeader) rows.RemoveAt(0);
            ReadPairs(rows.Where(row => row.Count >= 2).Select(row => new KeyValuePair<string, string>(row[0], row[1])));
        }

        private static bool IsCsv(string path)
        {
            return Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<TagMapRecord> RecordsToWrite()
        {
            return this.Where(r => r.m_WriteEnabled && (r.m_WriteEmpty || r.m_sValue != ""));
        }

        /// <summary>
        /// Each name goes to the record that carries it now; a name that several records carry goes
        /// to them in turn, in file order. A record with a conditional alternate tag is matched by
        /// its label at that moment, so a condition read earlier in the file counts. A name no
        /// label matches (the file was saved with the other tag set) is matched by default or
        /// alternate name.
        /// </summary>
        private void ReadPairs(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            List<TagMapRecord> conditional = this.Where(r => r.IsConditionalMap()).ToList();
            ILookup<string, TagMapRecord> byName = this.Where(r => !r.IsConditionalMap()).ToLookup(r => r.Name);
            ILookup<string, TagMapRecord> byDefault = this.ToLookup(r => r.m_DefaultName + r.m_Parent?.m_Suffix);
            ILookup<string, TagMapRecord> byAlternate = this.Where(r => r.m_AlternateName != "").ToLookup(r => r.m_AlternateName + r.m_Parent?.m_Suffix);
            Dictionary<string, int> seen = new Dictionary<string, int>();

            foreach (KeyValuePair<string, string> pair in pairs)
            {
                seen.TryGetValue(pair.Key, out int n);
                seen[pair.Key] = n + 1;

                TagMapRecord record = conditional.FirstOrDefault(r => r.Name == pair.Key);
                foreach (ILookup<string, TagMapRecord> lookup in new[] { byName, byDefault, byAlternate })
                {
                    if (record != null) break;
                    List<TagMapRecord> records = lookup[pair.Key].ToList();
                    if (records.Count > 0) record = records[Math.Min(n, records.Count - 1)];
                }

                if (record != null && record.m_ReadEnabled && (record.m_ReadEmpty || pair.Value != ""))
                {
                    record.m_sValue = pair.Value;
                }
            }
        }

        private static string CsvField(string text)
        {
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits CSV text into rows of fields; a quoted field may hold separators, doubled quotes
        /// and line breaks.
        /// </summary>
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
