// Stand-in for Syncfusion's PdfViewerControl (Syncfusion.PdfViewer.WPF, paid, not served): shows the pages of the PDF
// stream given to ItemSource, one under the other, rendered by PDFium through Docnet.Core.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace Syncfusion.Windows.PdfViewer
{
    public class PdfViewerControl : UserControl
    {
        // Pages are drawn at twice 72 dpi and shown at their size in points.
        private const double Scale = 2.0;

        private StackPanel m_Pages = new StackPanel();
        private Stream m_ItemSource;

        public PdfViewerControl()
        {
            Content = new ScrollViewer
            {
                Content = m_Pages,
                Background = Brushes.Gray,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
        }

        /// <summary>
        /// The PDF to show, read from its position to its end; null clears the view. The stream stays the caller's to close.
        /// </summary>
        public Stream ItemSource
        {
            get { return m_ItemSource; }
            set
            {
                m_ItemSource = value;
                m_Pages.Children.Clear();
                if (value != null)
                    ShowPages(value);
            }
        }

        private void ShowPages(Stream pdf)
        {
            MemoryStream bytes = new MemoryStream();
            pdf.CopyTo(bytes);
            using (IDocReader doc = DocLib.Instance.GetDocReader(bytes.ToArray(), new PageDimensions(Scale)))
            {
                for (int i = 0; i < doc.GetPageCount(); i++)
                {
                    using (IPageReader page = doc.GetPageReader(i))
                    {
                        int width = page.GetPageWidth();
                        int height = page.GetPageHeight();
                        BitmapSource image = BitmapSource.Create(width, height, 72 * Scale, 72 * Scale, PixelFormats.Bgra32, null,
                            page.GetImage(), width * 4);
                        // PDFium leaves the unpainted paper transparent.
                        m_Pages.Children.Add(new Border
                        {
                            Background = Brushes.White,
                            Margin = new Thickness(4),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Child = new Image { Source = image, Stretch = Stretch.None }
                        });
                    }
                }
            }
        }
    }
}
