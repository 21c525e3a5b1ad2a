/*
 * Edits, in a DataGrid window, the list of field definitions stored as text in one tag of a
 * TagMapCollection. The constructor parses the tag's text through DynamicXaml.ParseFieldDefData
 * into m_pdbFields. Pickers opened from grid cells then change, insert, cut, paste or duplicate
 * entries, and each accepted change ends in Refresh. Refresh regenerates the XAML, rebinds the
 * grid and, when live update is on, writes the text back and pushes it to PowerDB. Closing the
 * window serializes the list into the same tag. The options menu saves it to or restores it from a
 * per-tag text file, restores the factory default string, or copies it to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using PelneRix;
using Newtonsoft.Json;

namespace Spi4000App
{
	public partial class PdbTableEditor : Window
	{
		/// <summary>
		/// Static, so the most recently constructed editor's map is the one every instance reads
		/// and writes through LoadFromTag, SaveToTag and RestoreFactory.
		/// </summary>
		public static TagMapCollection m_LocalTagMap;
		private string m_Xaml;
		/// <summary>
		/// Serialized text of the last copied or cut entry; while it is null the row menu leaves
		/// out Paste.
		/// </summary>
		string m_PasteRecordStr = null;
		public string RowSpacing
		{
			get
			{
				return _rowSpacing;
			}
			set
			{
				_rowSpacing = value;
				// Every assignment, including the one in LoadFromTag, regenerates and rebinds the
				// grid through Refresh.
				Refresh();
			}
		}
		string	_rowSpacing = "0";
		public PdbTable m_pdbFields { get; set; } = new PdbTable();
		public string m_TestIt { get; set; } = "TestIt";
        protected string m_FieldDefTag = "";
        protected string m_FactoryDefault = "";
		/// <summary>
		/// m_FieldDefTag must be set before LoadFromTag, which looks the tag up by that name; the
		/// factory default is kept for the RestoreFactory option.
		/// </summary>
		public PdbTableEditor(TagMapCollection tagMap, string FieldDefDataTag, string FactoryDefault)
		{
            m_FactoryDefault = FactoryDefault;
			DynamicXamlControl.SetTagMap(tagMap);
			m_LocalTagMap = tagMap;
			InitializeComponent();
            m_FieldDefTag = FieldDefDataTag;
			LoadFromTag();
        }
        /// <summary>
        /// When the tag is absent nothing changes and the grid keeps its entries; otherwise the
        /// text is parsed into a fresh table, its row spacing goes to RowSpacing, which refreshes,
        /// and the grid is refreshed once more.
        /// </summary>
        public void LoadFromTag()
        {
            TagMapRecord sTag = m_LocalTagMap.FindTag(m_FieldDefTag);
            if (sTag != null)
            {
                m_pdbFields.Clear();
                m_pdbFields = DynamicXaml.ParseFieldDefData(sTag.m_sValue);
                RowSpacing = m_pdbFields.RowSpacing.ToString();
                Refresh();
            }
        }
		/// <summary>
		/// Returns obj itself when it is already a T, else the nearest visual ancestor of that
		/// type, or null at the root.
		/// </summary>
		T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
		{
			while (obj != null)
			{
				if (obj is T)
					return (T)obj;

				obj = VisualTreeHelper.GetParent(obj);
			}

			return null;
		}
		private void DataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.RightButton == MouseButtonState.Pressed)
			{
				// Walks up from the element actually hit, which can be a part inside the cell, to
				// its DataGridCell and focuses it; clicks outside any cell do nothing.
				DataGridCell cell = FindAncestor<DataGridCell>((DependencyObject)e.OriginalSource);
				if(cell != null)
				{
					cell.Focus();
				}
			}
		}
		/// <summary>
		/// Depth-first: each child is tested, then that child's own subtree, before the next
		/// sibling; returns the first T found or null.
		/// </summary>
		T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
		{
			for(int i=0; i< VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				T result = child as T;
				if(result != null)
				{
					return result;
				}
				result = FindVisualChild<T>(child);
				if(result != null)
				{
					return result;
				}
			}
			return null;
		}
        private void CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {

            var editingElement = e.EditingElement as TextBox;
            // On commit the edited text is pushed to the bound entry at once, because Refresh
            // rebuilds the grid from the source and would otherwise show the old value. Editors
            // that are not TextBoxes have no binding here and only refresh; cancelled edits are
            // left alone.
            if(e.EditAction == DataGridEditAction.Commit)
            {
                var binding = editingElement?.GetBindingExpression(TextBox.TextProperty);
                if (binding == null)
                {
                }
                else
                {
                    binding.UpdateSource();
                }
                Refresh();

            }
            return;


        }
		/// <summary>
		/// Same walk as FindVisualParent written as a do-while, so the starting element also counts
		/// as a match.
		/// </summary>
		static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
		{
			do
			{
				T _ref = current as T;
				if(null != _ref)
				{
					return _ref;
				}
				current = VisualTreeHelper.GetParent(current);
			} while (null != current);
			return null;
		}
       
		/// <summary>
		/// Row menu: the clicked Label's DataContext is the entry acted on. The choice is compared
		/// with the localized resource strings, and any accepted choice ends with Refresh.
		/// </summary>
		private void OnOptions_Click(object sender, MouseButtonEventArgs e)
		{
            Label lab = sender as Label;
            PdbTableDef pdbf = lab.DataContext as PdbTableDef;

            List<string> Opts = new List<string>
            {
               Properties.Resources.New
               , Properties.Resources.Cut 
               , Properties.Resources.Copy 
            };
            if (m_PasteRecordStr != null)
            {
                Opts.Add(Properties.Resources.Paste);
            }
            Opts.Add(Properties.Resources.Insert);
            Opts.Add(Properties.Resources.InsertDivider);
            Opts.Add(Properties.Resources.Delete);
            Opts.Add(Properties.Resources.DuplicateField);
            Opts.Add(Properties.Resources.DuplicateRow);
			Picker Picker = new Picker(Opts, 300);

			if (Picker.ShowDialog() == true)
			{
				if (Picker.RetValStr == Properties.Resources.Delete)
				{
					m_pdbFields.Remove(pdbf);
				}
				if (Picker.RetValStr == Properties.Resources.Copy)
				{
					// Copy keeps the entry's text form rather than the object, so each Paste
					// parses a new, independent entry.
					m_PasteRecordStr = pdbf.ToString();
                }

				if (Picker.RetValStr == Properties.Resources.Cut)
				{
					m_PasteRecordStr = pdbf.ToString();
					m_pdbFields.Remove(pdbf);
				}
				if (Picker.RetValStr == Properties.Resources.Paste)
				{
					PdbTableDef fr = new PdbTableDef(m_PasteRecordStr);
					// The pasted entry goes in front of the clicked one; Insert and InsertDivider
					// place their new entries the same way.
					int i = m_pdbFields.IndexOf(pdbf);
					m_pdbFields.Insert(i, fr);
				}

				if (Picker.RetValStr == Properties.Resources.Insert)
				{
					PdbTableDef fr = new PdbTableDef();
					int i = m_pdbFields.IndexOf(pdbf);
					m_pdbFields.Insert(i, fr);
				}
				if (Picker.RetValStr == Properties.Resources.InsertDivider)
				{
					// A divider starts a new row and gets the maroon background that
					// OnFieldTypeClick also gives it.
					PdbTableDef fr = new PdbTableDef { m_bNewRow = true, _BgColor = "MAROON", m_BaseFieldType = "DIVIDER" };
					int i = m_pdbFields.IndexOf(pdbf);
					m_pdbFields.Insert(i, fr);
				}
				if (Picker.RetValStr == Properties.Resources.DuplicateField)
				{
					// Duplicates are appended at the end of the table, not next to the source.
					DuplicateField(pdbf);
				}
                if (Picker.RetValStr == Properties.Resources.DuplicateRow)
                {
                    PdbTableDef pdbfRes = null;
                    // GetRowFields returns a separate list, so DuplicateField can append to
                    // m_pdbFields while this loop runs; only the first copy is flagged m_bNewRow.
                    foreach (PdbTableDef fSrc in GetRowFields(pdbf.m_Row))
                    {
                        PdbTableDef f = DuplicateField(fSrc);
                        if (pdbfRes == null)
                        {
                            pdbfRes = f;
                            pdbfRes.m_bNewRow = true;
                        }
                    }
                }

                if (Picker.RetValStr == Properties.Resources.New)
                {
                    PdbTableDef f = new PdbTableDef();
                    m_pdbFields.Add(f);
                }
				Refresh();
			}
		}
		/// <summary>
		/// Copies through the text form, so the new entry shares no state with Src.
		/// </summary>
		protected PdbTableDef DuplicateField(PdbTableDef Src)
		{
			PdbTableDef fNew = new PdbTableDef(Src.ToString());
			m_pdbFields.Add(fNew);
			return fNew;
		}
		/// <summary>
		/// Matches on m_Row and keeps table order; returns an empty list when no entry has that
		/// row.
		/// </summary>
		protected List<PdbTableDef> GetRowFields(int Row)
		{
			List<PdbTableDef> List = new List<PdbTableDef>();
			foreach (PdbTableDef f in m_pdbFields)
			{
				if (f.m_Row == Row)
				{
					List.Add(f);
				}
			}
			return List;
		}

		private void OnNewRow_Click(object sender, MouseButtonEventArgs e)
		{
			TextBlock tbk = sender as TextBlock;
			PdbTableDef pdb = tbk.DataContext as PdbTableDef;
			if (pdb.IsDivider())
			{
				// Dividers are always starts of new row
				return;
			}
			// YES sets m_bNewRow and NO clears it; the cell text is set directly so it shows the
			// choice before Refresh rebinds.
			Picker Picker = new Picker(new List<string> { Properties.Resources.YES, Properties.Resources.NO }, 300);
			Picker.Prompt = "  " + Properties.Resources.NewRowPrompt;
			if (Picker.ShowDialog() == true)
			{
				pdb.m_bNewRow = (Picker.RetValStr == Properties.Resources.YES);
				tbk.Text = Picker.RetValStr;
				Refresh();
			}
		}
		private void OnFieldTypeClick(object sender, MouseButtonEventArgs e)
		{
			Picker Picker = new Picker(dxc.FieldTypeValues.TransList, 200);
			if (Picker.ShowDialog() == true)
			{
				TextBlock tbk = sender as TextBlock;
				PdbTableDef pdb = tbk.DataContext as PdbTableDef;
				tbk.Text = Picker.RetValStr;
				// The picker shows translated names; Lookup turns the chosen name back into the
				// stored field type value.
				string fe = dxc.FieldTypeValues.Lookup(tbk.Text);
				// For example, label to divider skips the first block, then the type becomes the
				// divider type and the second block sets new row and maroon; divider to label runs
				// only the first block.
				if (fe != pdb.m_BaseFieldType)
				{
					// if leaving type divider
					// set new row to false
					// set to transparent or white
					if (pdb.IsDivider())
					{
						pdb.m_bNewRow = false;
						pdb.m_BaseFieldType = fe;
						// m_BaseFieldType already holds the new type here, so IsLabel judges the
						// type being entered: a divider turned into a label gets TRANSPARENT, into
						// anything else WHITE.
						pdb._BgColor = (pdb.IsLabel()) ? "TRANSPARENT" : "WHITE";
			        }

					pdb.m_BaseFieldType = fe;
					// if entering type divider
					// set new row to true
					// set background to maroon
					if (pdb.IsDivider())
					{
					    pdb.m_bNewRow = true;
                        pdb._BgColor = "MAROON";

					}
				}

				pdb.m_BaseFieldType = fe;

				Refresh();
			}
		}
		private void OnJustification_Click(object sender, MouseButtonEventArgs e)
		{
			Picker Picker = new Picker(dxc.JustificationValues.TransList, 200);
			if (Picker.ShowDialog() == true)
			{
				TextBlock tbk = sender as TextBlock;
				PdbTableDef pdb = tbk.DataContext as PdbTableDef;
				tbk.Text = Picker.RetValStr;
				// Stores the untranslated value that Lookup returns for the chosen name.
				pdb._Justification = dxc.JustificationValues.Lookup(tbk.Text);
				Refresh();
			}
		}
		private void OnFgColorClick(object sender, MouseButtonEventArgs e)
		{
			OnColorClick(sender, e, true);
		}
		private void OnBgColorClick(object sender, MouseButtonEventArgs e)
		{
			OnColorClick(sender, e, false);
		}
		/// <summary>
		/// Shared by the foreground and background cells; bFg picks which colour field receives the
		/// looked-up value. A sender without a PdbTableDef DataContext changes nothing.
		/// </summary>
		private void OnColorClick(object sender, MouseButtonEventArgs e, bool bFg)
		{
			Picker Picker = new Picker(ColorValues.TransList, 200);
			if (Picker.ShowDialog() == true)
			{
				TextBlock tbk = sender as TextBlock;
				PdbTableDef pdb = tbk.DataContext as PdbTableDef;
				if (pdb != null)
				{
					tbk.Text = Picker.RetValStr;
                    string Val = ColorValues.Lookup(tbk.Text);
                    if (bFg)
					{
						pdb._FgColor = Val;
					}
					else
					{
						pdb._BgColor = Val;
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// Called after every edit. The DataContext and ItemsSource are cleared and set again so
		/// bindings and grid rows are rebuilt even though the same objects are assigned back.
		/// </summary>
		public void Refresh()
		{
			DynamicXaml.UpdateXaml(m_pdbFields);

			// Force property update
			DataContext = null;
			DataContext = this;

			dataGrid.ItemsSource = null;
			dataGrid.ItemsSource = m_pdbFields;

            // With live update on, every refresh also writes the serialized table into the tag and
            // calls g.SetToPowerDB.
            if (g.Settings?.IsLivePowerDbUpdate ?? false)
            {
                SaveToTag();
                g.SetToPowerDB();
            }
		}

		private void OnRefresh_Click(object sender, RoutedEventArgs e)
		{
			Refresh();
		}
		private void OnAddField_Click(object sender, RoutedEventArgs e)
		{
			m_pdbFields.Add(new PdbTableDef());
			Refresh();
		}

        /// <summary>
        /// Builds the stored text: a "Spacing:" line with RowSpacing, then one line per entry in
        /// table order, each ending in a newline.
        /// </summary>
        string SaveToString()
        {
            string Str = "Spacing:" + RowSpacing + "\n";
            foreach (PdbTableDef r in m_pdbFields)
            {
                Str += r.ToString() + "\n";
            }
            return Str;
        }
		private void Window_Closed(object sender, EventArgs e)
		{
            SaveToTag();
		}
        /// <summary>
        /// When the tag is missing the text is dropped and the edits are not kept in the map.
        /// </summary>
        private void SaveToTag()
        {
            string Str = SaveToString();

            TagMapRecord sTag = m_LocalTagMap.FindTag(m_FieldDefTag);
            if (sTag != null)
            {
                sTag.m_sValue = Str;
            }
        }

        private void OnOptions_Click(object sender, RoutedEventArgs e)
		{
			Picker Picker = new Picker(new List<string> 
				{ 
					Properties.Resources.SaveAsDefault, 
                    Properties.Resources.RestoreDefault, 
                    Properties.Resources.RestoreFactory,
                    Properties.Resources.CreatePdbVar }, 200);
			if (Picker.ShowDialog() == true)
			{
				if (Picker.RetValStr == Properties.Resources.SaveAsDefault)
				{
                    SaveDefault();
				}
				if (Picker.RetValStr == Properties.Resources.CreatePdbVar)
				{
                    string Str = SaveToString();
                    // The clipboard text is the tag name line, the serialized table and a closing
                    // ":END" line.
                    Clipboard.SetText(this.m_FieldDefTag + "\n" + Str + "\n:END");
					mg.Message(Properties.Resources.CreatePdbVarMsg);
				}
				if (Picker.RetValStr == Properties.Resources.RestoreDefault)
				{
					// LoadDefault writes the file's text into g.m_TagMap; LoadFromTag then reloads
					// from m_LocalTagMap.
					LoadDefault(m_FieldDefTag);
                    LoadFromTag();
				}

				if(Picker.RetValStr == Properties.Resources.RestoreFactory)
				{
                    // Overwrites the tag with the factory string given to the constructor, then
                    // parses it back into the grid.
                    m_LocalTagMap.SetStrVar(m_FieldDefTag, m_FactoryDefault);
                    LoadFromTag();
				}
			}
		}
        #region DefaultStoreAndRestore
        
        public void SaveDefault()
        {
            string Str = SaveToString();

            // One text file per tag in App.AppDataPath, named after the tag; write failures are
            // shown in a message instead of thrown.
            string path = App.AppDataPath + "\\" + m_FieldDefTag + ".txt";
            try
            {
                File.WriteAllText(path, Str);
            }
            catch (Exception e)
            {
                mg.Message(e.Message);
            }
        }

        /// <summary>
        /// Static, so it works without an editor; when the file is missing the tag is left
        /// unchanged.
        /// </summary>
        public static void LoadDefault(string TagName)
        {
            string path = App.AppDataPath + "\\" + TagName + ".txt";
            if (File.Exists(path))
            {
                string Str = File.ReadAllText(path);
                g.m_TagMap.SetStrVar(TagName, Str);
              
            }
        }
        #endregion
	}

}
