/*
 * Builds one Excel file from a list of export tasks. Each task with non-empty HTML becomes an
 * ExcelAsync worker whose result is added to a shared ExcelPublisher. With multi-CPU enabled, the
 * workers run through SmartStartThreads and Save polls until all of them report back; otherwise
 * each task converts in turn on the calling thread. Results are published in task order, and save
 * then writes the workbook as xlsx or xls.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using Aspose.Cells;

namespace AnalyzerExportFramework
{
    public class ExcelExporter : Exporter
    {
        public ExcelExporter()
        {
            Exporter.SetExcelLicence();
        }

		public override byte[] Save(ExportTask[] tasks)
        {
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
            bool isXlsx = false;
            bool firstColumnAutoWidth = false;
            bool isDashboard = false;

            if (tasks.Length>0)
            {
                // Only the first task decides whether the publisher works in dashboard mode.
                isDashboard = tasks[0].IsDashboard;
            }
            ExcelPublisher publisher = new ExcelPublisher(isDashboard);

            if (this.EnableMultiCPU != -1)
            {
                foreach (ExportTask task in tasks)
                {
                    // Overwritten on every task, including tasks with empty HTML, so the last task
                    // sets both output options.
                    firstColumnAutoWidth = task.firstColumnAutoWidth;
                    isXlsx = task.IsExportExcel2007;
                    if (task.html.Length > 0)
                    {
                        ExcelAsync wrk = new ExcelAsync(this, task, timeout);
                        asyncThreads.Add(wrk);
                    }
                }
                // process report in parallel threads
                this.SmartStartThreads();
                // Polls every 200 ms until all workers report completion, failed ones included.
                // With no worker there is nothing to wait for. There is no separate time limit here.
                while (!asyncThreadsComplete && asyncThreads.Count > 0)
                {
                    Thread.Sleep(200);
                    // wait all threads finished
                }
                // Errors are checked in task order. The first failed worker's exception is thrown,
                // and nothing is saved.
                foreach (ExcelAsync wrk in asyncThreads)
                {
                    if (wrk.Error != null)
                        throw wrk.Error;

                    wrk.Publish(publisher);
                }

                // Emptied so that a later Save on this exporter starts with no leftover workers.
                asyncThreads.Clear(); // removed completed threads
            }
            else
            {
                foreach (ExportTask task in tasks)
                {
                    firstColumnAutoWidth = task.firstColumnAutoWidth;
                    isXlsx = task.IsExportExcel2007;
                    if (task.html.Length > 0)
                    {
                        ExcelAsync wrk = new ExcelAsync(this, task, timeout);
                        // Here a conversion exception propagates straight out of Save.
                        wrk.Convert();
                        wrk.Publish(publisher);
                    }
                }
            }
            return save(publisher, isXlsx, firstColumnAutoWidth);
        }

		public byte[] save(ExcelPublisher publisher, bool isXlsx, bool firstColumnAutoWidth)
        {
            Workbook wb = publisher.Publish(firstColumnAutoWidth);
            using (MemoryStream ms = new MemoryStream())
            {
                if (isXlsx)
                {
                    wb.Save(ms, new Aspose.Cells.XlsSaveOptions(SaveFormat.Xlsx));
                }
                else
                {
                    wb.Save(ms, new Aspose.Cells.XlsSaveOptions(SaveFormat.Excel97To2003));
                }
                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }
    }
}
