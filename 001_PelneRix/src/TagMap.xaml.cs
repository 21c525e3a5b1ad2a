using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;


namespace PelneRix
{
    /// <summary>
    /// Interaction logic for TagMap.xaml: edits how each tag is exported (alternate name, read and
    /// write flags, decimals, map) and loads or saves tag-map files (.PdbTm).
    /// </summary>
    public partial class TagMap : Window
    {
        /// <summary>
        /// The tag-map file read at start-up; Save offers it first.
        /// </summary>
        public static string LastFile = "";

        public string m_FormGuid = "";

        private TagMapCollection m_TagMap;
        private string m_Directory = "";
        private const string c_Filter = "Tag map (*.PdbTm)|*.PdbTm";

        public TagMap(TagMapCollection tagMap)
        {
            InitializeComponent();
            Owner = mg.GetActiveWindow();
            m_TagMap = tagMap;
            Title = Properties.Resources.TagMapTitle;
            LoadButton.Content = Properties.Resources.Load;
            SaveButton.Content = Properties.Resources.Save;
            CloseButton.Content = Properties.Resources.Close;
            string[] headers =
            {
                Properties.Resources.TagMapDescription, Properties.Resources.TagMapDefaultName, Properties.Resources.TagMapAlternateName,
                Properties.Resources.TagMapNameplate, Properties.Resources.TagMapRead, Properties.Resources.TagMapReadEmpty,
                Properties.Resources.TagMapWrite, Properties.Resources.TagMapWriteEmpty, Properties.Resources.TagMapDecimals,
                Properties.Resources.TagMapMap
            };
            for (int ndx = 0; ndx < headers.Length; ndx++)
                dataGrid.Columns[ndx].Header = headers[ndx];
            Loaded += (s, e) => Refresh();
            Closing += (s, e) => ApplyToAll();
        }

        /// <summary>
        /// Files are loaded from the PDB_TagMap folder of the program's data folder (where web
        /// uploads go).
        /// </summary>
        public void InitDirectory(string appDataPath)
        {
            m_Directory = Path.Combine(appDataPath, "PDB_TagMap");
            Directory.CreateDirectory(m_Directory);
        }

        /// <summary>
        /// One row for each default name; edits go to the first record of that name.
        /// </summary>
        private void Refresh()
        {
            FormGuidText.Text = Properties.Resources.TagMapFormGuid + " " + m_FormGuid;
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = m_TagMap.GroupBy(r => r.m_DefaultName).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Gives every record the definition of the first record with its default name.
        /// </summary>
        private void ApplyToAll()
        {
            dataGrid.CommitEdit();
            m_TagMap.LoadFromPdbVar(m_TagMap.MakePdbVar(","), ',');
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog() { Filter = c_Filter, InitialDirectory = m_Directory };
            if (dlg.ShowDialog() == true)
            {
                m_TagMap.LoadTagMap(dlg.FileName, ref m_FormGuid);
                Refresh();
            }
        }

        /// <summary>
        /// Writes the form GUID entry and one definition a line, the format LoadTagMap reads.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ApplyToAll();
            SaveFileDialog dlg = new SaveFileDialog() { Filter = c_Filter, InitialDirectory = Path.GetDirectoryName(LastFile), FileName = Path.GetFileName(LastFile) };
            if (dlg.ShowDialog() == true)
            {
                File.WriteAllText(dlg.FileName, "FormGUID," + m_FormGuid + ";\r\n" + m_TagMap.MakePdbVar(",").Replace(";", ";\r\n"));
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
