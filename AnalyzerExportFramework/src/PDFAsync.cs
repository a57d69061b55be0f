using System;
using System.Collections;
using EO.Pdf;

namespace AnalyzerExportFramework
{
    public class PDFAsync : ExportAsync
    {
        private PDFExporter exporter;
        private bool showHeader;
        private bool showFooter;
        private bool showMargin;
        private bool useClientSize;

        private PdfDocument pdfDoc;

        public PDFAsync(PDFExporter exporter, ExportTask task, int timeout, bool showHeader, bool showFooter, bool showMargin, bool useClientSize)
            : base(task, timeout)
        {
            this.exporter = exporter;
            this.showHeader = showHeader;
            this.showFooter = showFooter;
            this.showMargin = showMargin;
            this.useClientSize = useClientSize;
        }
        /// <summary>
        /// Each job has its own creator.
        /// </summary>
        PDFCreator pdfCreator = new PDFCreator();

        protected override void Main()
        {
            try
            {
                pdfDoc = pdfCreator.ConvertTaskToPDF(task, showHeader, showFooter, showMargin, useClientSize, timeout);
            }
            catch (Exception e)
            {
                // A failing job keeps its exception, and PDFExporter rethrows it.
                error = e;
            }
            finally
            {
                // Finished is always set, so batch waits in SmartStartThreads end even after a
                // failure. It is set before the callback so the callback counts this job as done.
                this.Finished = true;
                lock(this.exporter) {
                    exporter.AsyncTaskCallback();
                }
            }
        }
        public void Publish(ArrayList list)
        {
            // This adds null if conversion failed or never ran.
            list.Add(this.pdfDoc);
        }
    }
}
