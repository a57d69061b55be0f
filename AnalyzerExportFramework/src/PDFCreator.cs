using System;
using System.Drawing;
using System.IO;
using EO.Pdf;

namespace AnalyzerExportFramework
{
    /// <summary>
    /// Renders one task's HTML through EO.Pdf.
    /// </summary>
    public class PDFCreator
    {
        public PdfDocument ConvertTaskToPDF(ExportTask task, bool showHeader, bool showFooter, bool showMargin, bool useClientSize, int timeout)
        {
            HtmlToPdfOptions options = new HtmlToPdfOptions();
            if (showHeader)
                options.HeaderHtml = task.reportName;
            if (showFooter)
                options.FooterHtml = "Page {page_number} of {total_pages}";
            if (!showMargin)
                options.OutputArea = new RectangleF(0, 0, options.PageSize.Width, options.PageSize.Height);
            // At client size the content keeps its own width instead of being fitted to the page.
            options.AutoFitX = useClientSize ? HtmlToPdfAutoFitMode.None : HtmlToPdfAutoFitMode.ScaleToFit;
            options.MaxLoadWaitTime = timeout;

            PdfDocument doc = new PdfDocument();
            HtmlToPdf.ConvertHtml(task.html, doc, options);
            return doc;
        }

        /// <summary>
        /// Returns one JPEG stream per page, rendered with no header, footer or margin at client
        /// size.
        /// </summary>
        public MemoryStream[] ConvertTaskToImage(ExportTask task, int timeout)
        {
            PdfDocument doc = ConvertTaskToPDF(task, false, false, false, true, timeout);
            using (MemoryStream pdf = new MemoryStream())
            {
                doc.Save(pdf);
                pdf.Seek(0, SeekOrigin.Begin);
                return JPGExporter.ConvertPdfToJpg(pdf, task.ImageDPI);
            }
        }
    }
}
