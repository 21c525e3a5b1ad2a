/*
 * Edits the contact resistance test data stored in g.Data.m_ContactResistanceData through mouse
 * and button handlers. Each handler opens a picker or dialog, writes the chosen value into that
 * shared data object, then calls Refresh, which rebinds the control and calls g.SetToPowerDB.
 */
using PelneRix;

using Spi4000App.Properties;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Spi4000App
{
    /// <summary>
    /// ContactResistance.xaml 的交互逻辑
    /// </summary>
    public partial class ContactResistance : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ContactResistance()
        {
            InitializeComponent();
            // Binds the current data as soon as the control is created.
            Refresh();
        }
        private void OnCrUnit(object sender, MouseButtonEventArgs e)//阻抗单位
        {
            Picker p = new Picker(new List<string>() { Properties.Resources.OhmMicro, Properties.Resources.OhmMilliVolt }, 200);
            if (p.ShowDialog() == true)
            {
                // The picker returns display text, so it is compared with the resource string; any
                // choice other than the micro-ohm text is stored as "mV".
                g.Data.m_ContactResistanceData.m_CrUnit = p.RetValStr == Properties.Resources.OhmMicro ? "µΩ" : "mV";
                Refresh();
            }
        }
        public void Refresh()
        {
            // Clearing DataContext first makes WPF re-evaluate every binding even though the same
            // data object is assigned again.
            DataContext = null;
            DataContext = g.Data.m_ContactResistanceData;
            // An empty property name tells listeners that all properties may have changed.
            OnPropertyChanged(""); 
            g.SetToPowerDB();
        }

        private void OnTextEntry(object sender, RoutedEventArgs e)
        {
            mg.AlphaEntryBoxMouseDown(sender, e);
        }

        private void OnCrPassFail(object sender, MouseButtonEventArgs e)
        {
            PFE pfe = PassFailEmpty.Select();
            // Empty is treated as a cancel, so the stored tag is left unchanged.
            if (pfe != PFE.Empty)
            {
                g.Data.m_ContactResistanceData.m_CrPfeTag.m_sValue = pfe.ToString();
                Refresh();
            }
        }

        private void OnOptions(object sender, RoutedEventArgs e)
        {
            List<string> list = new List<string>();
            ContactResistanceData crData = g.Data.m_ContactResistanceData;
            // The show/hide entries are only offered while the comment text is empty; with
            // comments present, only Clear Data is listed.
            if (crData.m_bForceCommentsVisible == true && crData.m_Comments == "")
                list.Add(Properties.Resources.Options_Hide_Comments);
            if (crData.m_bForceCommentsVisible == false && crData.m_Comments == "")
                list.Add(Properties.Resources.Options_ShowComments);
            list.Add(Properties.Resources.ClearData);
            Picker p = new Picker(list, 400);
            if (p.ShowDialog() == true)
            {
                if (p.RetValStr == Properties.Resources.Options_ShowComments)
                    crData.m_bForceCommentsVisible = true;
                if (p.RetValStr == Properties.Resources.Options_Hide_Comments)
                    crData.m_bForceCommentsVisible = false;
                if (p.RetValStr == Properties.Resources.ClearData)
                    if (mg.Message(Properties.Resources.AreYouSureToClearTest, true))
                        g.Data.m_ContactResistanceData.Clear();
            }
            // The main window is refreshed even when the picker is cancelled.
            g.Main.Refresh();
        }
    }
}
