// Stand-in for Syncfusion's EditControl (Syncfusion.Edit.WPF, paid, not served): a plain-text editor for curve scripts
// built on a WPF TextBox, with the members CurveEditor calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Edit")]

namespace Syncfusion.Windows.Edit
{
    /// <summary>
    /// The lines of the text, without their line ends.
    /// </summary>
    public class LineItemsCollection : List<string>
    {
        internal LineItemsCollection(string text)
            : base(text.Replace("\r\n", "\n").Split('\n'))
        {
        }
    }

    public class EditControl : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(EditControl), new FrameworkPropertyMetadata("", OnTextPropertyChanged));

        private TextBox m_Box = new TextBox();
        private string m_DocumentSource;

        public event PropertyChangedCallback TextChanged;

        public EditControl()
        {
            m_Box.AcceptsReturn = true;
            m_Box.AcceptsTab = true;
            m_Box.FontFamily = new FontFamily("Consolas, Courier New");
            m_Box.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_Box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_Box.SetBinding(TextBox.TextProperty, new Binding("Text")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            Content = m_Box;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string SelectedText
        {
            get { return m_Box.SelectedText; }
        }

        public LineItemsCollection Lines
        {
            get { return new LineItemsCollection(Text); }
        }

        /// <summary>
        /// The file shown; setting it loads the file's text (a file not there yet gives an empty text).
        /// </summary>
        public string DocumentSource
        {
            get { return m_DocumentSource; }
            set
            {
                m_DocumentSource = value;
                Text = File.Exists(value) ? File.ReadAllText(value) : "";
            }
        }

        public void LoadFile(string fileName)
        {
            DocumentSource = fileName;
        }

        /// <summary>
        /// Selects from startColumn of line startLine to endColumn of line endLine. Lines count from 1; line and column
        /// are kept within the text, so (0, Lines.Count, 0, length of the last line) selects all of it.
        /// </summary>
        public void SelectLines(int startLine, int endLine, int startColumn, int endColumn)
        {
            int start = Offset(startLine, startColumn);
            m_Box.Select(start, Math.Max(0, Offset(endLine, endColumn) - start));
        }

        private int Offset(int line, int column)
        {
            LineItemsCollection lines = Lines;
            line = Math.Min(Math.Max(line, 1), lines.Count);
            int lineStart = 0;
            for (int i = 0; i < line - 1; i++)
            {
                lineStart = Text.IndexOf('\n', lineStart) + 1;
            }
            return lineStart + Math.Min(Math.Max(column, 0), lines[line - 1].Length);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditControl)d).TextChanged?.Invoke(d, e);
        }
    }
}
