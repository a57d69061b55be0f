/*
 * Runs the conversion of one export task, either on a worker thread through Main or directly
 * through Convert, and keeps the result until Publish hands it to an ExcelPublisher. Image tasks
 * are rendered into image streams, with an optional legend sheet built from the legend-items
 * block. Other tasks load the report filter and HTML into a sheet and reshape it with
 * ExcelBuilderTable. Main stores any exception in error for the exporter to rethrow, rather than
 * letting the thread fail.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace AnalyzerExportFramework
{
    public class ExcelAsync : ExportAsync
    {
        private ExcelExporter exporter;
        private ExcelBuilder builder;

        private Worksheet legend;
        private MemoryStream[] images;
        private Worksheet sheet;

        public ExcelAsync(ExcelExporter exporter, ExportTask task, int timeout)
            : base(task, timeout)
        {
            this.exporter = exporter;
        }

        protected override void Main()
        {
            try
            {
                this.Convert();
            }
            catch (Exception t)
            {
                this.error = t;
            }
            finally
            {
                this.Finished = true;

                // A failed worker reports too, so that Save stops waiting. Several workers can
                // finish at the same moment, so the lock lets only one of them run the exporter
                // callback at a time.
                lock (exporter)
                {
                    exporter.AsyncTaskCallback();
                }
            }
        }

        public void Convert()
        {
            // Number and date text is parsed with en-US rules on this thread, whatever the machine
            // culture is.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
            if (task.convertToImage)
            {
                if (!task.IsExportExcelNoImage)
                    processImage();
            }
            else
            {
                this.processTable();
            }
        }

        public void Publish(ExcelPublisher publisher)
        {
            // Images take precedence over a sheet. When neither was produced, as in image mode
            // with the no-image option, nothing is added.
            if (images != null)
            {
                publisher.AddSheet(task.sheetName, task.partName, images, legend);
            }
            else
            {
                if (sheet!=null)
                    publisher.AddSheet(task.sheetName, task.partName, sheet);
            }
        }

        private void processImage()
        {
			PDFCreator pc = new PDFCreator();

            // The legend block is cut out of task.html before rendering, so it goes to the legend
            // sheet and not into the images. A legend that fails to load leaves legend null.
            if (task.html.IndexOf("<div legendItems=\"true\">") != -1)
            {
                LegendItemsSizzer legendSizzer = new LegendItemsSizzer();
                task.html = legendSizzer.run(task.html);
                string legendItems = legendSizzer.Target;

                ExcelConverter ec = new ExcelConverter();
                if (ec.Run(legendItems))
                {
                    ec.RearrangeLegendItem();
                    legend = ec.Sheet;
                }

                images = pc.ConvertTaskToImage(task, timeout);
            }
            else
            {
                images = pc.ConvertTaskToImage(task, timeout);
                legend = null;
            }
        }

        private void processTable()
        {
            ExcelConverter ec = new ExcelConverter();
            // The report filter is prepended to the table HTML, so both load into one sheet.
            if (ec.Run(task.reportFilter+task.html))
            {
                sheet = ec.Sheet;

                builder = new ExcelBuilderTable(sheet);
                sheet = builder.Build();
            }
            else
            {
                // A failed load with no message leaves sheet null and is not reported, so Publish
                // skips it.
                if (ec.Error != null)
                    throw new Exception(ec.Error);
            }
        }
    }
}
