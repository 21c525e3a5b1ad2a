/*
 * Connects the insulation-resistance screen to the shared insulation resistance data held under
 * g.Data, and turns edits in the view into writes on that data. Text boxes, pass/fail pickers, the
 * unit picker and the options menu all write straight into that shared object and then call
 * Refresh. Refresh recomputes the temperature correction, rebinds the DataContext and raises a
 * change notification covering every property. Changing the equipment temperature first looks up a
 * new Tcf, so the correction factor follows the temperature before the view is refreshed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using PelneRix;
using System.Collections.Generic;
namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for ResistanceControl.xaml
    /// </summary>
    public partial class ResistanceControl : UserControl, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// A null or empty property name tells WPF bindings that every property of this object may
        /// have changed, which is how Refresh updates the whole view at once.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public string Reading { get; set; }






        /// <summary>
        /// Reads and writes the shared tag directly and raises no notification itself, so the view
        /// shows a new value only after Refresh runs.
        /// </summary>
        public double Tcf
        {
            get
            {
                return g.Data.m_InsulationResistanceData.m_TcfTag.m_dValue;
            }
            set
            {
                g.Data.m_InsulationResistanceData.m_TcfTag.m_dValue = value;
            }
        }
        public double EquipmentTemperature
        {
            get
            {
                return g.Data.m_InsulationResistanceData.m_EquipmentTempTag.m_dValue;
            }
            set
            {
                g.Data.m_InsulationResistanceData.m_EquipmentTempTag.m_dValue = value;
                this.UpdateTcf();
            }
        }

        public void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
        }

        public void Refresh( )
        {
            g.Data.m_InsulationResistanceData.UpdateTemperatureCorrection();

            // Setting DataContext to null first forces the bindings to re-read their values,
            // because assigning the same object again would not be seen as a change.
            DataContext = null;
            DataContext = g.Data.m_InsulationResistanceData;
            OnPropertyChanged("");
            g.SetToPowerDB();
        }
        public void UpdateTcf( )
        {
            // Tcf comes from the temperature lookup keyed on the current equipment temperature,
            // and Refresh then pushes the new value to the view.
            Tcf = g.m_TempLookup.GetK(EquipmentTemperature);
            Refresh();
        }

        public string EquipmentTemperatureStr
        {
            get
            {
                // Displayed with one decimal place, so 23.46 is shown as "23.5".
                return EquipmentTemperature.ToString("F1");
            }
            set
            {
                double temp = 0.0;
                // TryParse leaves temp at 0 when the text does not parse, so entering "abc" sets
                // the temperature to 0.0 and recomputes Tcf for that value.
                double.TryParse(value, out temp);
                EquipmentTemperature = temp;

                // This Refresh runs in addition to the one the EquipmentTemperature setter has
                // already triggered through UpdateTcf.
                Refresh();
            }
        }


        public ResistanceControl( )
        {
            InitializeComponent( );
            // Runs the temperature correction once before the control is first shown.
            Refresh();
            DataContext = g.Data.m_InsulationResistanceData;
        }



   

        private void OnBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            // Each text box carries in its Tag the key of the data field it edits. A box whose key
            // maps to no tag still triggers a refresh, but nothing is stored.
            TagMapRecord tag = IrConvert.GetTag((string)box.Tag);
            if (tag != null)
            {
                tag.m_sValue = box.Text;
            }
            this.Refresh();
        }

        private void OnPhPhPassFail(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // An Empty selection leaves the stored value as it is and skips the refresh. Any other
            // result is stored as the enum's name text.
            PFE result = PassFailEmpty.Select();
            if (result != PFE.Empty)
            {
                g.Data.m_InsulationResistanceData.m_PhPhPfeTag.m_sValue = result.ToString();
                Refresh();
            }
        }

        private void OnPhaseFramePassFail(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PFE result = PassFailEmpty.Select();
            if (result != PFE.Empty)
            {
                g.Data.m_InsulationResistanceData.m_PhFramePfeTag.m_sValue = result.ToString();
                Refresh();
            }
        }

        private void OnLineLoadPassFail(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PFE result = PassFailEmpty.Select();
            if (result != PFE.Empty)
            {
                g.Data.m_InsulationResistanceData.m_LineLoadPfeTag.m_sValue = result.ToString();
                Refresh();
            }
        }

        private void OnIrUnit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            List<string> values = new List<string>();
            values.Add(Properties.Resources.OhmMegga);
            values.Add(Properties.Resources.OhmGigga);
            values.Add(Properties.Resources.OhmTerra);

            Picker p = new Picker(values, 200);
            bool? ret = p.ShowDialog();
            if (ret == true)
            {
                // The stored unit is a single letter that defaults to "M"; choosing the OhmGigga
                // entry stores "G" and the OhmTerra entry stores "T".
                string IrSt = "M";
                if (p.RetValStr == Properties.Resources.OhmGigga)
                {
                    IrSt = "G";
                }
                if (p.RetValStr == Properties.Resources.OhmTerra)
                {
                    IrSt = "T";
                }
                g.Data.m_InsulationResistanceData.m_IrUnit = IrSt;
                Refresh();
            }
        }

        private void OnOptions(object sender, RoutedEventArgs e)
        {
            List<string> items = new List<string>();
            InsulationResistanceData ir = g.Data.m_InsulationResistanceData;
            // The show and hide choices are offered only while the comments text is empty. When
            // comments exist, ClearData is the only item listed.
            if(ir.m_bForceCommentsVisible && ir.m_Comments == "")
            {
                items.Add(Properties.Resources.Options_Hide_Comments);
            }
            if (ir.m_bForceCommentsVisible == false && ir.m_Comments == "")
            {
                items.Add(Properties.Resources.Options_ShowComments);
            }
            items.Add(Properties.Resources.ClearData);
            Picker p = new Picker(items, 400);
            bool? ret = p.ShowDialog();
            if(ret == true)
            {
                if(p.RetValStr ==   Properties.Resources.Options_ShowComments)
                {
                    ir.m_bForceCommentsVisible = true;
                }
                if (p.RetValStr == Properties.Resources.Options_Hide_Comments)
                {
                    ir.m_bForceCommentsVisible = false;
                }
                if (p.RetValStr == Properties.Resources.ClearData)
                {
                    // The data is cleared only after the user confirms the message.
                    if(mg.Message(Properties.Resources.AreYouSureToClearTest, true))
                    {
                        g.Data.m_InsulationResistanceData.Clear();
                    }
                }
            }
            // The main window is refreshed whether or not the picker was confirmed.
            g.Main.Refresh();
        }
    }
}
