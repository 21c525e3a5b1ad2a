using System;
using System.Collections.Generic;


namespace PelneRix
{
    /// <summary>
    /// One field of a form layout, one layout line of nine '|'-separated items:
    /// NewRow(YES/No)|width|type|tag name|border "l,t,r,b"|background|foreground|justification|text
    /// (a label's text, or a picker's options "a,b,c" or "GetVar(ListTag)").
    /// </summary>
    public class PdbTableDef
    {
        public const string LABEL = "LABEL";
        public const string TEXT = "TEXT";
        public const string PICKER = "PICKER";
        public const string CHECKBOX = "CHECKBOX";
        public const string BLANK = "BLANK";
        public const string DIVIDER = "DIVIDER";

        /// <summary>
        /// The row the field lands in, counted from 1; set when the layout is parsed or drawn.
        /// </summary>
        public int m_Row { get; set; }
        public bool m_bNewRow { get; set; } = false;
        /// <summary>
        /// The field's share of the row's width, kept as written (".8", "1.").
        /// </summary>
        public string m_Width { get; set; } = "1";
        public string m_BaseFieldType { get; set; } = TEXT;
        public string m_TagName { get; set; } = "";
        public string m_Border { get; set; } = "";
        public string _BgColor { get; set; } = "";
        public string _FgColor { get; set; } = "";
        public string _Justification { get; set; } = "";
        public string m_Text { get; set; } = "";

        public PdbTableDef()
        {
        }

        /// <summary>
        /// Missing items stay empty; a '|' in the text (the ninth item) is kept in it.
        /// </summary>
        public PdbTableDef(string line)
        {
            string[] items = line.Split('|', 9);
            string Item(int ndx) { return ndx < items.Length ? items[ndx] : ""; }
            m_bNewRow = Item(0).Equals("YES", StringComparison.OrdinalIgnoreCase);
            m_Width = Item(1);
            m_BaseFieldType = Item(2);
            m_TagName = Item(3);
            m_Border = Item(4);
            _BgColor = Item(5);
            _FgColor = Item(6);
            _Justification = Item(7);
            m_Text = Item(8);
        }

        public override string ToString()
        {
            return string.Join("|", m_bNewRow ? "YES" : "No", m_Width, m_BaseFieldType, m_TagName, m_Border,
                _BgColor, _FgColor, _Justification, m_Text);
        }

        public bool IsDivider()
        {
            return m_BaseFieldType == DIVIDER;
        }

        public bool IsLabel()
        {
            return m_BaseFieldType == LABEL;
        }
    }

    /// <summary>
    /// The fields of a form layout in order, and the gap between its rows. The layout text is an
    /// optional "Spacing:n" line, then one field a line.
    /// </summary>
    public class PdbTable : List<PdbTableDef>
    {
        private const string c_Spacing = "Spacing:";

        public int RowSpacing = 0;

        public static PdbTable Parse(string text)
        {
            PdbTable table = new PdbTable();
            foreach (string l in (text ?? "").Split('\n'))
            {
                string line = l.TrimEnd('\r');
                if (line.Trim() == "")
                    continue;
                if (line.StartsWith(c_Spacing))
                    int.TryParse(line.Substring(c_Spacing.Length), out table.RowSpacing);
                else
                    table.Add(new PdbTableDef(line));
            }
            table.SetRowNumbers();
            return table;
        }

        /// <summary>
        /// A field marked NewRow starts the next row, and a divider has a row of its own; the first
        /// field is in row 1.
        /// </summary>
        internal void SetRowNumbers()
        {
            int row = 0;
            PdbTableDef prev = null;
            foreach (PdbTableDef f in this)
            {
                if (prev == null || f.m_bNewRow || f.IsDivider() || prev.IsDivider())
                    row++;
                f.m_Row = row;
                prev = f;
            }
        }
    }
}
