// Stand-in for PowerDB's form viewer library PdbFormViewerLib (not served): SavePDFForControl writes a PDF of a WPF
// control, one page of the control's size, drawn with RenderTargetBitmap and written by PDFsharp.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdbFormViewerLib
{
    public class FormDocker
    {
        // The control is drawn at twice the screen's 96 dpi.
        private const double Dpi = 192;

        public void SavePDFForControl(FrameworkElement control, string pdfPath)
        {
            // A control that scrolls, as the report does, is laid out at its whole height so that all
            // of it is drawn; its parent lays it out again afterwards.
            control.UpdateLayout();
            control.Measure(new Size(control.ActualWidth, double.PositiveInfinity));
            control.Arrange(new Rect(0, 0, control.ActualWidth, control.DesiredSize.Height));
            Rect bounds = new Rect(0, 0, control.ActualWidth, control.ActualHeight);

            // Drawn through a brush so that the control's own offset in its parent does not shift it.
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, bounds);
                dc.DrawRectangle(new VisualBrush(control), null, bounds);
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(bounds.Width * Dpi / 96),
                (int)Math.Ceiling(bounds.Height * Dpi / 96), Dpi, Dpi, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            (VisualTreeHelper.GetParent(control) as UIElement)?.InvalidateMeasure();

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream image = new MemoryStream())
            {
                png.Save(image);
                image.Position = 0;

                PdfDocument document = new PdfDocument();
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(bounds.Width * 72 / 96);
                page.Height = XUnit.FromPoint(bounds.Height * 72 / 96);
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                using (XImage picture = XImage.FromStream(image))
                {
                    gfx.DrawImage(picture, 0, 0, page.Width.Point, page.Height.Point);
                }
                document.Save(pdfPath);
            }
        }
    }
}
