using System;
using System.Windows.Data;

namespace Spi4000App
{
	/// <summary>
	/// A result cell of the results table is named by "phase|afal", for example "B|Al". The cell's
	/// Tag carries it to OnPlay; as a converter parameter it picks the cell's text from the row's
	/// TestRecord, or its colour when a third part "Color" follows.
	/// </summary>
	public class PhaseAfAlConverter : IValueConverter
	{
		public static void ParsePhaseAfAl(string s, out PHASE phase, out AFAL afal)
		{
			string[] parts = s.Split('|');
			phase = (PHASE)Enum.Parse(typeof(PHASE), parts[0]);
			afal = (AFAL)Enum.Parse(typeof(AFAL), parts[1]);
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			TestRecord rec = value as TestRecord;
			if (rec == null)
				return "";
			PHASE phase;
			AFAL afal;
			string s = parameter.ToString();
			ParsePhaseAfAl(s, out phase, out afal);
			bool color = s.EndsWith("|Color");
			// An untested cell shows the play mark that starts its test. A converter's result is
			// not converted again, so the colour goes to Foreground as a brush.
			if (rec.Phase[(int)phase].AfAl[(int)afal].IsEmpty())
				return color ? System.Windows.Media.Brushes.Black : "▶";
			return color ? new System.Windows.Media.BrushConverter().ConvertFromString(rec.PassFailColor(phase, afal)) : rec.ValStr(phase, afal);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
