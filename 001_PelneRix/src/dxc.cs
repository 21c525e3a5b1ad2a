using System;
using System.Collections.Generic;


namespace PelneRix
{
    /// <summary>
    /// A list of layout values (as written in the layout text) with the text shown for each.
    /// </summary>
    public class TranslatedValues
    {
        public List<string> Values;
        public List<string> TransList;

        public TranslatedValues(List<string> values, List<string> shown)
        {
            Values = values;
            TransList = shown;
        }

        /// <summary>
        /// The layout value of a shown text; a text not in the list is returned as it is.
        /// </summary>
        public string Lookup(string translated)
        {
            int ndx = TransList.IndexOf(translated);
            return ndx < 0 ? translated : Values[ndx];
        }
    }

    /// <summary>
    /// The field types and justifications a form layout offers.
    /// </summary>
    public static class dxc
    {
        public static TranslatedValues FieldTypeValues = new TranslatedValues(
            new List<string> { PdbTableDef.LABEL, PdbTableDef.TEXT, PdbTableDef.PICKER, PdbTableDef.CHECKBOX, PdbTableDef.BLANK, PdbTableDef.DIVIDER },
            new List<string> { Properties.Resources.FieldLabel, Properties.Resources.FieldText, Properties.Resources.FieldPicker,
                Properties.Resources.FieldCheckBox, Properties.Resources.FieldBlank, Properties.Resources.FieldDivider });

        public static TranslatedValues JustificationValues = new TranslatedValues(
            new List<string> { "LEFT", "CENTER", "RIGHT" },
            new List<string> { Properties.Resources.JustifyLeft, Properties.Resources.JustifyCenter, Properties.Resources.JustifyRight });
    }

    /// <summary>
    /// The colour names a form layout uses and their RGB values; the names are shown as they are.
    /// </summary>
    public static class ColorValues
    {
        private static readonly Dictionary<string, string> s_Rgb = new Dictionary<string, string>
        {
            { "TRANSPARENT", "#00FFFFFF" },
            { "WHITE", "#FFFFFF" },
            { "BLACK", "#000000" },
            { "GRAY20", "#CCCCCC" },
            { "GRAY40", "#999999" },
            { "GRAY60", "#666666" },
            { "MAROON", "#800000" },
            { "RED", "#FF0000" },
            { "YELLOW", "#FFFF00" },
            { "GREEN", "#008000" },
            { "BLUE", "#0000FF" },
            { "NAVY", "#000080" }
        };

        public static List<string> TransList = new List<string>(s_Rgb.Keys);

        public static string Lookup(string translated)
        {
            return translated;
        }

        /// <summary>
        /// "#rrggbb" (or "#aarrggbb") of a colour name; null for an unknown or empty name.
        /// </summary>
        public static string Rgb(string name)
        {
            return s_Rgb.TryGetValue(name.ToUpperInvariant(), out string rgb) ? rgb : null;
        }
    }
}
