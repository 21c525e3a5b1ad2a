/*
 * Shows a results table and turns "CrType|Phase|Field" keys into insulation resistance reading
 * values. Refresh swaps the control's DataContext for the table's after refreshing it, and
 * IrConvert resolves keys through GetTag.
 */
using PelneRix;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
	public partial class ReportElement : UserControl
	{

		public ReportElement()
		{
			InitializeComponent();
			ResultsTable.DataContext = ResultsTable;
		}
		public void Refresh(TestElement TestElementIn = null)
		{
			// Clearing first makes bindings re-read even when the table keeps the same context
			// object.
			this.DataContext = null;
			ResultsTable.Refresh(TestElementIn);
			this.DataContext = ResultsTable.DataContext;
		}
	}


	// Maps a "CrType|Phase|Field" string to the value of the matching insulation resistance reading tag
	public class IrConvert : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] values, System.Type targetType,
		object parameter, System.Globalization.CultureInfo culture)
		{
			// Only values[0] is read; a key with no matching tag shows as an empty string.
			TagMapRecord t = GetTag((string)values[0]);
			if (t != null)
				return t.m_sValue;
			return "";

		}
		
		public  object [] ConvertBack(object value, System.Type [] targetTypes,
		object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

		public static PelneRix.TagMapRecord GetTag(string parms)
		{
			string[] iLocalList = parms.Split('|');
			if (iLocalList.Length == 3)
			{
				InsulationResistance.CrType crType = (InsulationResistance.CrType)System.Enum.Parse(typeof(InsulationResistance.CrType),iLocalList[0]);
				int iPhase = 0;
				// A phase that fails to parse stays 0.
				int.TryParse(iLocalList[1],out iPhase);
				// "AdjReading" picks the corrected reading tag; any other third field gives the
				// plain reading tag.
				if(iLocalList[2] == "AdjReading")
					return g.Data.m_InsulationResistanceData.m_Record[(int)crType].m_Phase[iPhase].m_CorectedReadingTag;
				
				return  g.Data.m_InsulationResistanceData.m_Record[(int)crType].m_Phase[iPhase].m_ReadingTag;
			}
			// A key without exactly three parts yields null.
			return null;
		}
	}
}
