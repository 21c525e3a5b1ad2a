using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Spi4000App
{
	// the converter interrogates the point being drawn, returning the set point color per phase
	public class ResultInteriorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Syncfusion.UI.Xaml.Charts.ChartSegment seg = value as Syncfusion.UI.Xaml.Charts.ChartSegment;
			// Segment items must be CurvePoint or the cast throws; anything that is not a segment
			// draws red.
			if (seg != null)
				return ((CurvePoint)seg.Item).Color;

			return new SolidColorBrush(Colors.Red); ;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way converter for point colours only.
			throw new NotSupportedException();
		}
	}
}
