/*
 * Shows the molded case records in MoldedCaseReportControl, rebuilding them on construction and on
 * each Refresh, and re-raises mouse wheel turns from the report control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelneRix;

namespace Spi4000App 
{   
    public partial class MoldedCaseReport : UserControl 
    {
        public MoldedCaseReport () 
        {
            InitializeComponent ();
            Refresh ();            
        }
        public void Refresh ()
        {
            // As on the Molded Case screen, the rows are numbered and judged before they are shown.
            g.Data.m_MultiMoldedCaseRecords.Refresh();
            g.Data.m_MultiMoldedCaseRecords.UpdatePassFail();
            // Clearing ItemsSource first makes the control rebuild its rows, even though the same
            // collection object is set again.
            MoldedCaseReportControl.ItemsSource = null;
            MoldedCaseReportControl.ItemsSource = g.Data.m_MultiMoldedCaseRecords;
        }
        private void DoNotStealMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The original event is marked handled, and a fresh copy is routed from the report
            // control instead.
            e.Handled = true;
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            args.RoutedEvent = MouseWheelEvent;
            args.Source = e.Source;
            MoldedCaseReportControl.RaiseEvent(args);
        }
    }
}
