/*
 * Turns a job's tasks into one merged PDF. SaveToStream either queues one PDFAsync per task,
 * starts them through SmartStartThreads and polls every 200 ms, or converts the tasks one after
 * another on the calling thread. It then merges the documents with EO.Pdf and saves the result to
 * a MemoryStream. Save asks for the full page layout, while other callers can pick their own.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using EO.Pdf;

namespace AnalyzerExportFramework
{
    public class PDFExporter : Exporter
    {
        public PDFExporter()
            : base()
        {
        }

        /// <summary>
        /// Converts every task and joins the documents in task order. The stream is returned at
        /// its start.
        /// </summary>
        public MemoryStream SaveToStream(ExportTask[] tasks, bool showHeader, bool showFooter, bool showMargin, bool useClientSize)
        {
            ArrayList docs = new ArrayList();
            // An EnableMultiCPU of -1 selects the serial path; any other value queues one PDFAsync
            // per task.
            if (this.EnableMultiCPU != -1)
            {
                foreach (ExportTask task in tasks)
                {
                    asyncThreads.Add(new PDFAsync(this, task, timeout, showHeader, showFooter, showMargin, useClientSize));
                }
                this.SmartStartThreads();
                while (!asyncThreadsComplete && asyncThreads.Count > 0)
                {
                    Thread.Sleep(200);
                }
                // Documents are joined in task order, whatever order the threads finished in.
                foreach (PDFAsync wrk in asyncThreads)
                {
                    // A stored task error is rethrown here, so no PDF comes out when any task
                    // failed.
                    if (wrk.Error != null)
                        throw wrk.Error;
                    wrk.Publish(docs);
                }
                // Clearing the list keeps finished PDFAsync objects out of the next job run on
                // this exporter.
                asyncThreads.Clear();
            }
            else
            {
                PDFCreator creator = new PDFCreator();
                foreach (ExportTask task in tasks)
                {
                    docs.Add(creator.ConvertTaskToPDF(task, showHeader, showFooter, showMargin, useClientSize, timeout));
                }
            }
            PdfDocument doc = PdfDocument.Merge((PdfDocument[])docs.ToArray(typeof(PdfDocument)));
            MemoryStream stream = new MemoryStream();
            doc.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public override byte[] Save(ExportTask[] tasks)
        {
            // Header with the report name, page-number footer, page margin, and content scaled to
            // fit the page width.
            using (MemoryStream pdf = this.SaveToStream(tasks, true, true, true, false))
            {
                return pdf.ToArray();
            }
        }
    }
}
