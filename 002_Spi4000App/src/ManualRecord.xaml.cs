/*
 * Rows for manual test records, each handler taking its ManualRecordData from the sender's
 * DataContext. Text fields open the alpha entry, and min/max fields open the number pad with the
 * record's units in the Tag. Phase and option choices go through a Picker, write the choice back
 * to the record, then notify the record's bindings or refresh the main window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// The manual test records (ManualRecordData) as rows: in the report over
    /// g.Data.m_ManualRecords and in ManualResultViewer over the one record being made.
    /// </summary>
    public partial class ManualRecord : UserControl
    {
        public ManualRecord()
        {
            InitializeComponent();
        }

        private void OnTextEntry(object sender, RoutedEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
        }

        private void OnMinMax(object sender, RoutedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // The number pad offers the units of the record's test type.
            t.Tag = "Units " + ((ManualRecordData)t.DataContext).UnitsOptions;
            mg.EntryBoxMouseDown(t);
        }

        /// <summary>
        /// The picker lists the NUM_PHASES labels in index order, so the chosen item's RetVal is
        /// used as the phase index.
        /// </summary>
        private void OnPhase(object sender, RoutedEventArgs e)
        {
            ManualRecordData r = (ManualRecordData)((FrameworkElement)sender).DataContext;
            List<string> phases = new List<string>();
            for (int i = 0; i < g.NUM_PHASES; i++)
                phases.Add(g.PhaseStr(i));
            Picker p = new Picker(phases, 200);
            if (p.ShowDialog() == true)
            {
                r.m_PhaseNdx = (int)p.RetVal;
                // Only the phase label binding is read again, not the whole window.
                r.OnPropertyChanged(nameof(r.PhaseLblStr));
            }
        }

        private void OnOptions(object sender, RoutedEventArgs e)
        {
            ManualRecordData r = (ManualRecordData)((FrameworkElement)sender).DataContext;
            List<string> items = new List<string>();
            // Hide is offered only while the comments are empty, so a record with comments keeps
            // showing them.
            if (r.m_bShowComments && r.m_Comments == "")
                items.Add(Properties.Resources.Options_Hide_Comments);
            if (!r.m_bShowComments)
                items.Add(Properties.Resources.Options_ShowComments);
            string pageBreak = mg.PageBreakString(r.m_PageBreak);
            items.Add(pageBreak);
            Picker p = new Picker(items, 400);
            if (p.ShowDialog() == true)
            {
                // Choices are matched by their text, so each option string must differ from the
                // page-break text.
                if (p.RetValStr == Properties.Resources.Options_ShowComments)
                    r.m_bShowComments = true;
                if (p.RetValStr == Properties.Resources.Options_Hide_Comments)
                    r.m_bShowComments = false;
                if (p.RetValStr == pageBreak)
                    r.m_PageBreak = mg.ChangePageBreak(r.m_PageBreak) ?? r.m_PageBreak;
                g.Main.Refresh();
            }
        }
    }
}
