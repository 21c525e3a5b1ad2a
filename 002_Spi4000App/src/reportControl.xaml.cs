/*
 * Report screen that gathers the sub-views for a whole test record and refills them from the
 * shared g.Data. Its visibility properties are worked out on every read from the manual records
 * and the breaker info, and binding DataContext to the control itself makes them read again.
 * Refresh first refreshes the child sections, then detaches the list and result-table sources and
 * reattaches them with the current data.
 */
using PelneRix;
using System.Windows;
namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for reportControl.xaml
    /// </summary>
    /// 
    public partial class reportControl : BaseScreen
    {
        public Visibility ManualVisible
        {
            get
            {
                // With a count of 0 the manual tests section is collapsed, so it takes up no
                // space.
                if (g.Data.m_ManualRecords.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            // Assigned values are ignored; visibility depends only on whether manual records
            // exist.
            set
            {
            }
        }

        public Visibility AsLeftVisible
        {
            get
            {
                if (g.Data.BreakerInfo.m_bHasAsFoundAsLeft == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility PhasePlotVisible
        {
            get
            {
                if (g.Data.BreakerInfo.m_bPhasePlotVisible == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility GroundPlotVisible
        {
            get
            {
                if (g.Data.BreakerInfo.m_bGroundPlotVisible == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public reportControl( )
        {
            this.InitializeComponent( );
            // Both graphs have the same model flag; this setting makes one plot ground and the
            // other plot phase.
            GroundBreakerGraph.model.IsPlotGround = true;
            PhaseBreakerGraph.model.IsPlotGround = false;
            // Stores this instance in g as the report view.
            g.ReportsViewReference = this;
            // Sets the alternate settings section to its as-left mode.
            AltSettings.SetToAsLeft(true);
            Refresh();
        }

        public override void Refresh( )
        {
            Nameplate.Refresh();
            Settings.Refresh();
            AltSettings.Refresh();
            Inspection.Refresh();
            this.Resistance.Refresh();
            ContactResistance.Refresh();

            this.GroundBreakerGraph.Refresh();
            this.PhaseBreakerGraph.Refresh();

            // Resetting to null and then back to this makes the visibility bindings read the
            // current breaker info again.
            DataContext = null;
            DataContext = this;

            // The record list and the four results tables are detached here and reattached with
            // current data below.
            ManualTests.RecordList.ItemsSource = null;
            LongTime.ResultsTable.Refresh(null);
            ShortTime.ResultsTable.Refresh(null);
            Ground.ResultsTable.Refresh(null);
            Inst.ResultsTable.Refresh(null);

            DataContext = this;
            ManualTests.RecordList.ItemsSource = g.Data.m_ManualRecords;
            // Timing tests are indexed by ELEMENTS value, one entry per element type.
            this.LongTime.Refresh(g.Data.TimingPuTests[(int)ELEMENTS.LONG_TIME]);
            this.ShortTime.Refresh(g.Data.TimingPuTests[(int)ELEMENTS.SHORT_TIME]);
            Inst.Refresh(g.Data.TimingPuTests[(int)ELEMENTS.INSTANT]);
            Ground.Refresh(g.Data.TimingPuTests[(int)ELEMENTS.GROUND_FAULT]);
            MoldedCaseReport.Refresh();
        }

 
    }
}
