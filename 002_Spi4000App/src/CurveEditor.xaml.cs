/*
 * Edits a curve script file in a Syncfusion edit control, with the file path held in
 * g.Data.BreakerInfo.CurveFile. On open, a non-empty existing file is shown directly. Otherwise
 * LoadFile resets the curve and breaker data before loading. Saves write the editor's full text to
 * the path and store that path in the registry. A dirty flag, set on text change and cleared after
 * load or save, drives the save prompt on close.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Syncfusion.Windows.Edit;

namespace Spi4000App
{
    public class CurveEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// The raw value behind bMenuEnabled. The setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        private bool _bMenuEnabled;

        public bool bMenuEnabled
        {
            get { return _bMenuEnabled; }
            set
            {
                if (value != _bMenuEnabled)
                {
                    _bMenuEnabled = value;
                    OnPropertyChanged("bMenuEnabled");
                }
            }
        }

        public CurveEditorViewModel(bool UseMenu = true)
        {
            _bMenuEnabled = UseMenu;
        }
    }

    public partial class CurveEditor : Window
    {
        protected bool bDirty;

        CurveEditorViewModel CEViewModel = new CurveEditorViewModel(true);

        public CurveEditor(bool bUseMenu = true)
        {
            InitializeComponent();
            Owner = g.Main;
            // Replaces the field's default view model so the menu state follows the constructor
            // argument.
            CEViewModel = new CurveEditorViewModel(bUseMenu);
            this.DataContext = CEViewModel;
            UpdateTitle();

            long FileSize = 0;
            // A missing file makes Length throw, and an empty or null path makes FileInfo throw.
            // Both are swallowed, so FileSize stays 0 and LoadFile runs instead.
            try
            {
                FileInfo fInfo = new FileInfo(g.Data.BreakerInfo.CurveFile);
                FileSize = fInfo.Length;
            }
            catch { }

            if (FileSize > 0)
                ScriptControl.DocumentSource = g.Data.BreakerInfo.CurveFile;
            else
                LoadFile();

            // Cleared last, because loading text into the control can raise text changes that set
            // the flag.
            bDirty = false;
        }

        protected void LoadFile()
        {
            // Curve and breaker data return to defaults only when the file differs from the one
            // the control shows.
            if (g.Data.BreakerInfo.CurveFile != ScriptControl.DocumentSource)
            {
                g.Data.ResetCurve();        // Set curves back to default
                g.Data.ClearData(true);     // Set the breaker data back to defaults
            }

            ScriptControl.LoadFile(g.Data.BreakerInfo.CurveFile);
            g.RegistryWriteStr(RegKey.CURVE_FILE, g.Data.BreakerInfo.CurveFile);
        }

        protected void UpdateTitle()
        {
            Title = Properties.Resources.VbEditor + ":" + g.Data.BreakerInfo.CurveFile;
        }

        protected void MySaveFile()
        {
            SaveFile(g.Data.BreakerInfo.CurveFile);
            g.RegistryWriteStr(RegKey.CURVE_FILE, g.Data.BreakerInfo.CurveFile);
            UpdateTitle();
            bDirty = false;
        }

        protected void SaveFile(string fileName)
        {
            LineItemsCollection lstLines = ScriptControl.Lines;
            int nCount = lstLines.Count;
            if (nCount > 0)
            {
                // Selects from the first line to the end of the last line, using the last line's
                // length as the end column. It then reads the selection as the whole text. With no
                // lines, nothing is written and the file is left as it was.
                string contents = lstLines[nCount - 1].ToString();
                int nCharCnt = contents.Length;
                ScriptControl.SelectLines(0, nCount, 0, nCharCnt);
                contents = ScriptControl.SelectedText;      // Gets all text
                ScriptControl.SelectLines(0, 0, 0, 0);      // Clear selections
                File.WriteAllText(fileName, contents);
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Title = Properties.Resources.SaveAsTitle,
                DefaultExt = "vb",
                InitialDirectory = (new FileInfo(g.Data.BreakerInfo.CurveFile)).Directory.FullName,
                FileName = (new FileInfo(g.Data.BreakerInfo.CurveFile)).Name
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // The chosen path becomes the current curve file before saving, so the title,
                // registry and later saves all use it.
                g.Data.BreakerInfo.CurveFile = saveFileDialog.FileName;
                MySaveFile();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Asks only when there are unsaved edits, and saves only when g.Message returns true.
            // The window closes either way.
            if (bDirty && g.Message(Properties.Resources.SaveCurvePrompt, true))
                MySaveFile();
            base.OnClosing(e);
        }

        void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bDirty = true;
        }

        private void OnSaveCurve(object sender, RoutedEventArgs e)
        {
            MySaveFile();
        }

        private void OnNewCurve(object sender, RoutedEventArgs e)
        {
            // When GetCurveFileName returns true, the file now named in BreakerInfo.CurveFile is
            // loaded and shown in the title.
            if (CurveHelper.GetCurveFileName())
            {
                LoadFile();
                UpdateTitle();
            }
        }
    }
}
