using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace PelneRix
{
    /// <summary>
    /// Marks a property of a DynamicXamlControl (or a class derived from it) as one of its settings;
    /// OriginalValue is the value "restore defaults" puts back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicVarInfoAttribute : Attribute
    {
        public object OriginalValue;
        public PropertyInfo m_ThePropertyInfo;

        public DynamicVarInfoAttribute(object originalValue = null)
        {
            OriginalValue = originalValue;
        }
    }

    /// <summary>
    /// Draws a form from its layout (see PdbTable) and edits the values of the tags its fields
    /// name: text boxes, pickers and check boxes ("X" or empty) write into the tag map.
    /// </summary>
    public class DynamicXamlControl : UserControl
    {
        /// <summary>
        /// The tag map the fields read and write.
        /// </summary>
        public static TagMapCollection s_LocalTagMap;

        /// <summary>
        /// The tag holding this form's layout text (e.g. "Header__TableDef"); Refresh draws it.
        /// </summary>
        public string FieldDefTag { get; set; } = "";

        private const string c_GetVar = "GetVar(";

        public DynamicXamlControl()
        {
            Loaded += (s, e) => Refresh();
        }

        public static void SetTagMap(TagMapCollection tagMap)
        {
            s_LocalTagMap = tagMap;
        }

        public PdbTable ParseFieldDefData(string text)
        {
            return PdbTable.Parse(text);
        }

        /// <summary>
        /// Draws the layout held in FieldDefTag again with the current tag values.
        /// </summary>
        public void Refresh()
        {
            TagMapRecord layout = FieldDefTag == "" || s_LocalTagMap == null ? null : s_LocalTagMap.FindTag(FieldDefTag);
            if (layout != null)
                UpdateXaml(ParseFieldDefData(layout.m_sValue));
        }

        /// <summary>
        /// Draws the given layout: each row a grid whose columns share the width by the fields'
        /// widths.
        /// </summary>
        public void UpdateXaml(PdbTable table)
        {
            table.SetRowNumbers();
            StackPanel rows = new StackPanel();
            Grid row = null;
            int rowNumber = 0;
            foreach (PdbTableDef f in table)
            {
                if (f.m_Row != rowNumber)
                {
                    rowNumber = f.m_Row;
                    row = new Grid() { Margin = new Thickness(0, rows.Children.Count == 0 ? 0 : table.RowSpacing, 0, 0) };
                    rows.Children.Add(row);
                }
                double.TryParse(f.m_Width, NumberStyles.Float, CultureInfo.InvariantCulture, out double width);
                row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(width, GridUnitType.Star) });
                FrameworkElement cell = MakeField(f, width);
                Grid.SetColumn(cell, row.ColumnDefinitions.Count - 1);
                row.Children.Add(cell);
            }
            Content = rows;
        }

        private static Brush ToBrush(string name, Brush otherwise)
        {
            string rgb = ColorValues.Rgb(name);
            return rgb == null ? otherwise : new SolidColorBrush((Color)ColorConverter.ConvertFromString(rgb));
        }

        private FrameworkElement MakeField(PdbTableDef f, double width)
        {
            Border border = new Border()
            {
                BorderBrush = Brushes.Black,
                Background = ToBrush(f._BgColor, f.IsLabel() || f.m_BaseFieldType == PdbTableDef.BLANK ? Brushes.Transparent : Brushes.White)
            };
            double[] sides = f.m_Border.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0).ToArray();
            if (sides.Length == 4)
                border.BorderThickness = new Thickness(sides[0], sides[1], sides[2], sides[3]);
            Brush fg = ToBrush(f._FgColor, Brushes.Black);
            TextAlignment align = f._Justification == "CENTER" ? TextAlignment.Center : f._Justification == "RIGHT" ? TextAlignment.Right : TextAlignment.Left;
            TagMapRecord tag = null;
            if (f.m_TagName != "" && s_LocalTagMap != null)
                tag = s_LocalTagMap.FindTag(f.m_TagName) ?? new TagMapRecord(f.m_TagName, s_LocalTagMap);

            switch (f.m_BaseFieldType)
            {
                case PdbTableDef.DIVIDER:
                    border.Height = 4 * width;
                    break;
                case PdbTableDef.LABEL:
                    border.Child = new TextBlock() { Text = f.m_Text, Foreground = fg, TextAlignment = align, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                    break;
                case PdbTableDef.TEXT:
                    if (tag != null)
                    {
                        TextBox box = new TextBox() { Foreground = fg, TextAlignment = align, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
                        box.SetBinding(TextBox.TextProperty, new Binding("m_sValue") { Source = tag, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                        box.PreviewMouseDown += (s, e) => mg.AlphaEntryBoxMouseDown(s, e);
                        border.Child = box;
                    }
                    break;
                case PdbTableDef.PICKER:
                case PdbTableDef.CHECKBOX:
                    if (tag != null)
                    {
                        TextBlock value = new TextBlock() { Text = tag.m_sValue, Foreground = fg, TextAlignment = align, Margin = new Thickness(2), MinHeight = 20 };
                        border.Cursor = Cursors.Hand;
                        if (f.m_BaseFieldType == PdbTableDef.CHECKBOX)
                            border.MouseLeftButtonUp += (s, e) => { tag.m_sValue = tag.m_sValue == "X" ? "" : "X"; value.Text = tag.m_sValue; };
                        else
                            border.MouseLeftButtonUp += (s, e) => PickValue(f, tag, value);
                        border.Child = value;
                    }
                    break;
            }
            return border;
        }

        /// <summary>
        /// A picker's options are its text "a,b,c", or with "GetVar(ListTag)" the value of the tag
        /// ListTag (set by the form's script).
        /// </summary>
        private void PickValue(PdbTableDef f, TagMapRecord tag, TextBlock value)
        {
            string options = f.m_Text.Trim();
            if (options.StartsWith(c_GetVar) && options.EndsWith(")"))
                options = s_LocalTagMap.FindTag(options.Substring(c_GetVar.Length, options.Length - c_GetVar.Length - 1))?.m_sValue ?? "";
            Picker picker = new Picker(options.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList(), 200);
            if (picker.ShowDialog() == true)
            {
                tag.m_sValue = picker.RetValStr;
                value.Text = tag.m_sValue;
            }
        }

        /// <summary>
        /// The settings properties (marked DynamicVarInfo) of this control's class.
        /// </summary>
        public IEnumerable<DynamicVarInfoAttribute> ObjectPropertyInfoArray
        {
            get
            {
                foreach (PropertyInfo pi in GetType().GetProperties())
                {
                    DynamicVarInfoAttribute info = pi.GetCustomAttribute<DynamicVarInfoAttribute>();
                    if (info != null)
                    {
                        info.m_ThePropertyInfo = pi;
                        yield return info;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the values of the other control's settings properties into this one.
        /// </summary>
        public void copyPropertiesFrom(DynamicXamlControl other)
        {
            foreach (DynamicVarInfoAttribute info in other.ObjectPropertyInfoArray)
                info.m_ThePropertyInfo.SetValue(this, info.m_ThePropertyInfo.GetValue(other));
        }
    }
}
