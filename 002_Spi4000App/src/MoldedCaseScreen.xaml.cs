using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// The Molded Case screen: the molded-case breakers of g.Data.m_MultiMoldedCaseRecords, each
    /// with its nameplate and per-phase results. A result cell starts its test
    /// (MoldedCaseRecordControl.OnPlay), and OnTestDone writes the measured value into it.
    /// </summary>
    public partial class MoldedCaseScreen : BaseScreen
    {
        public MoldedCaseScreen()
        {
            // A new job starts with one breaker to fill in.
            if (g.Data.m_MultiMoldedCaseRecords.Count == 0)
                g.Data.m_MultiMoldedCaseRecords.NewRecord();
            DataContext = this;
            InitializeComponent();
            Refresh();
        }

        public string UseMvDropStr
        {
            get { return g.Data.m_MultiMoldedCaseRecords.m_bUseMvDrop ? Properties.Resources.MvDropTest : Properties.Resources.ContactResistanceTest; }
        }

        public override void Refresh()
        {
            g.Data.m_MultiMoldedCaseRecords.Refresh();
            g.Data.m_MultiMoldedCaseRecords.UpdatePassFail();
            Records.Refresh();
            DataContext = null;
            DataContext = this;
        }

        /// <summary>
        /// A new breaker takes the nameplate of the one before it, as breakers tested together are
        /// mostly alike.
        /// </summary>
        private void OnAddBreaker(object sender, System.Windows.RoutedEventArgs e)
        {
            MultiMoldedCaseCollection records = g.Data.m_MultiMoldedCaseRecords;
            MultiMoldedCaseRecord r = records.NewRecord();
            records.Refresh();
            if (records.Count > 1)
                r.CopyNameplate(records[records.Count - 2]);
            g.Main.Refresh();
        }

        private void OnUseMvDrop(object sender, System.Windows.RoutedEventArgs e)
        {
            g.Data.m_MultiMoldedCaseRecords.m_bUseMvDrop = !g.Data.m_MultiMoldedCaseRecords.m_bUseMvDrop;
            g.Main.Refresh();
        }

        /// <summary>
        /// Writes the run's result into the cell that started it: the trip time, or for the
        /// instantaneous cell the trip current. A run without a trip leaves the cell as it was.
        /// </summary>
        public override void OnTestDone()
        {
            PlayValueVar cell = MoldedCaseRecordControl.m_ActiveCell;
            if (cell != null && (g.spiInterface.bBreakerTrip || g.spiInterface.bSimBreakerTrip))
            {
                if (cell.IsPickup())
                {
                    double current = g.spiInterface.CurrentBasedOnTime;
                    if (current == 0)
                        current = g.spiInterface.MeasuredCurrent;
                    cell.value = current;
                }
                else
                {
                    cell.value = g.spiInterface.TestTime;
                }
            }
            MoldedCaseRecordControl.m_ActiveCell = null;
            g.Data.m_MultiMoldedCaseRecords.UpdatePassFail();
            g.SetToPowerDB();
            g.AutoSave();
        }
    }
}
