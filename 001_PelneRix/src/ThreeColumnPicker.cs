/*
 * Lists records in a three-column grid sorted by columns one, two and three. The user narrows them
 * by typed search text or by picking a column-one or column-two value. Clicking a row returns its
 * record in m_Selection with DialogResult true. m_Records keeps the full sorted list and
 * m_DisplayRecords the current view, and each change to the view or the font size ends in Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Schema;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for ThreeColumnPicker.xaml
    /// </summary>
    public partial class ThreeColumnPicker : Window
    {
        public List<ThreeColumnPickerRecord> m_Records;
        public ThreeColumnPickerRecord m_Selection;
        public List<ThreeColumnPickerRecord> m_DisplayRecords;

        /// <summary>
        /// Plain getters with no change notification; they switch with m_bLargeFont and are re-read
        /// only when Refresh resets the DataContext.
        /// </summary>
        public int m_FontSize { get { if (!m_bLargeFont) return 15; return 30; } }
        public int m_RowHeight { get { if (!m_bLargeFont) return 30; return 60; } }
        public int m_ScrollBarWidth { get { if (!m_bLargeFont) return 25; return 50; } }
        public string m_CellMargin { get { if (! m_bLargeFont) return "0,2,0,0"; return "0,8,0,0"; } }
        public bool m_bLargeFont = true;

        public ThreeColumnPicker(List<ThreeColumnPickerRecord> InRecords, Window parentWindow = null)
        {
            this.m_Records = InRecords.OrderBy(x => x.m_Col1).
                ThenBy(x => x.m_Col2).
                ThenBy(x => x.m_Col3).ToList();
            // Filters replace m_DisplayRecords with new lists, so m_Records, set only here, keeps
            // every record.
            m_DisplayRecords = m_Records;
            this.Owner = parentWindow != null ? parentWindow : Application.Current.MainWindow;
            InitializeComponent();
            Refresh();
        }

        public void Refresh()
        {
            // Clearing both before reassigning makes bindings and the grid reload even when the
            // same objects come back.
            this.DataContext = null;
            dataGrid.ItemsSource = null;
            this.DataContext = this;
            dataGrid.ItemsSource = m_DisplayRecords;

        }
        public string m_Header1 { get; set; } = "Header One";
        public string m_Header2 { get; set; } = "Header Two";
        public string m_Header3 { get; set; } = "Header Three";
        public string m_SearchText { get; set; } = "";

        public void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
            UpdateSearchResults();
        }

        private void OnSearch(object sender, RoutedEventArgs e)
        {
            UpdateSearchResults();
        }

        private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyConverter converter = new KeyConverter();
            string str = converter.ConvertToString(e.Key)!;

            // Letters are lowercased unless Shift alone is held, so Shift with Ctrl still gives
            // lowercase.
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                str = str.ToLower();
            }

            // Single-character key names such as "A" are appended by hand and marked handled, so
            // the box does not insert them again. Longer names like "Space" or "D1" go to the
            // deferred branch.
            if (str.Length == 1)
            {
                m_SearchText = SearchBox.Text + str;
                SearchBox.Text = m_SearchText;
                e.Handled = true;
                UpdateSearchResults();
            }
            else
            {
                // Keys the box applies itself (Back, Delete, digits) change its text only after
                // this handler, so the list is filtered once they have.
                Dispatcher.BeginInvoke(new Action(UpdateSearchResults), DispatcherPriority.Background);
            }
        }

        private void UpdateSearchResults()
        {
            string str = SearchBox.Text.ToLower();
            // Only the search text is lowercased; m_Combined is matched as stored, so its letters
            // must be lowercase to match typed text.
            m_DisplayRecords = m_Records.Where(obj => obj.m_Combined.Contains(str)).ToList();
            Refresh();

            // The text may have been set in code, so the caret is moved to the end and typing
            // keeps appending.
            SearchBox.CaretIndex = SearchBox.Text.Length;
            // An empty box matches everything anyway; this also resets the view to the full list
            // and clears m_SearchText.
            if (SearchBox.Text == "")
            {
                m_DisplayRecords = m_Records;
                m_SearchText = "";
                Refresh();
            }
        }

        private void FilterCol1_Click(object sender, RoutedEventArgs e)
        {
            // Choices come from all records, so picking one drops any search or column-two filter.
            var options = m_Records.Select(obj => obj.m_Col1).Distinct().ToList();
            Picker picker = new Picker(options, 200);
            if (picker.ShowDialog() == true)
            {
                m_DisplayRecords = m_Records.Where(obj => obj.m_Col1 == picker.RetValStr).ToList();
                Refresh();
            }
        }

        private void FilterCol2_Click(object sender, RoutedEventArgs e)
        {
            // Choices come from the current view, so this narrows whatever filter already applies.
            var options = m_DisplayRecords.Select(obj => obj.m_Col2).Distinct().ToList();
            Picker picker = new Picker(options, 200);
            if (picker.ShowDialog() == true)
            {
                m_DisplayRecords = m_DisplayRecords.Where(obj => obj.m_Col2 == picker.RetValStr).ToList();
                Refresh();
            }
        }

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            m_SearchText = "";
            SearchBox.Text = m_SearchText;
            m_DisplayRecords = m_Records;
            Refresh();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void OnSelect(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridRow)
            {
                var row = sender as DataGridRow;

                m_Selection = row!.DataContext as ThreeColumnPickerRecord;

                this.DialogResult = true;
                this.Close();
            }
        }

        private void Font_Click(object sender, RoutedEventArgs e)
        {
            m_bLargeFont = !m_bLargeFont;
            Refresh();
        }
    }
    public class ThreeColumnPickerRecord
    {
        public int m_Ndx;
        public string m_BgColor
        {
            get
            {
                // Odd indexes give Beige and even ones LightGray.
                if ((m_Ndx & 0x01) == 0x01) return "Beige";
                else return "LightGray";
            }
        }
        public string m_Col1 { get; set; }
        public string m_Col2 { get; set; }
        public string m_Col3 { get; set; }
        public string m_Extra { get; set; }
        public string m_FontSize { get; set; } = "20";
        public string m_FgColor { get; set; } = "Maroon";

        /// <summary>
        /// Searched by UpdateSearchResults; left empty, it matches only an empty search.
        /// </summary>
        public string m_Combined = "";

        public object? m_Obj;
    }
}
