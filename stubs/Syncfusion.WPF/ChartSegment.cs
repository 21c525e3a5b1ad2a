// Stand-in for Syncfusion's SfChart ChartSegment (Syncfusion.UI.Xaml.Charts, paid, not served): the one drawn piece of a
// chart series and the data item it stands for, which ResultInteriorConverter reads.
namespace Syncfusion.UI.Xaml.Charts
{
    public class ChartSegment
    {
        public object Item { get; set; }
    }
}
