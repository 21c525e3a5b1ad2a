namespace Spi4000App
{
    /// <summary>
    /// The Resistance screen: insulation and contact resistance readings.
    /// </summary>
    public partial class ResistanceScreen : BaseScreen
    {
        public ResistanceScreen()
        {
            InitializeComponent();
        }

        public override void Refresh()
        {
            Resistance.Refresh();
            ContactResistance.Refresh();
        }
    }
}
