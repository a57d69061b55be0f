/*
 * Runs the worker executable under mono as a separate process against an ExportService that this
 * process publishes on a fixed local port, with its settings written to the config file beside it.
 * Each test writes the config, builds a job from tasks, runs the worker, and then reads the Result
 * or Error the worker left on the service. Tests share that file and port, so the assembly turns
 * test parallelization off, and RunWorker unpublishes the service afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Text;
using AnalyzerExportFramework;
using AnalyzerExportService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalyzerExportFramework.Tests
{
    /// <summary>
    /// Starts AnalyzerExportWorker.exe as a user does, against the service stand-in served from
    /// this process, with the settings written beside the worker.
    /// </summary>
    public class WorkerTests
    {
        /// <summary>
        /// Written into the config as TcpPort and also used to serve the job, so the worker
        /// connects where the service listens.
        /// </summary>
        const int Port = 2017;
        static readonly String Folder = AppDomain.CurrentDomain.BaseDirectory;

        internal static void WriteConfig(String enableMultiCPU, String pluginPath)
        {
            // Overwrites the whole file on each call; every test calls this first, so no setting
            // carries over from the test before.
            File.WriteAllText(Path.Combine(Folder, "AnalyzerExportService.exe.config"),
                "<configuration><appSettings><add key=\"TcpServer\" value=\"127.0.0.1\" /><add key=\"TcpPort\" value=\"" + Port + "\" />"
                + "<add key=\"EnableMultiCPU\" value=\"" + enableMultiCPU + "\" /><add key=\"PluginPath\" value=\"" + pluginPath + "\" /></appSettings></configuration>");
        }

        internal static ExportTask Task(String html)
        {
            // ReportId 7, reportName Report and OwnerName owner are the values the plugin test
            // expects to read back.
            return new ExportTask { html = html, reportName = "Report", ImageDPI = 96, ReportId = 7, OwnerName = "owner" };
        }

        /// <summary>
        /// Runs the worker with the arguments; with a job, serves it first and hands back what
        /// the worker submitted. Returns the worker's output.
        /// </summary>
        internal static String RunWorker(ExportService service, String arguments)
        {
            if (service != null)
                ExportService.Serve(service, Port);
            try
            {
                // The path is quoted so a folder with spaces stays one argument.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "AnalyzerExportWorker.exe") + "\" " + arguments);
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                using (Process worker = Process.Start(start))
                {
                    // Reading the output to the end before waiting keeps the worker from blocking
                    // on a full pipe; the wait then fails the test if the worker runs past two
                    // minutes.
                    String output = worker.StandardOutput.ReadToEnd();
                    Assert.True(worker.WaitForExit(120000));
                    return output;
                }
            }
            finally
            {
                // Runs in finally, so the job stops being served even when starting or reading the
                // worker throws.
                if (service != null)
                    RemotingServices.Disconnect(service);
            }
        }

        internal static ExportService Job(ExportJob.Type type, params ExportTask[] tasks)
        {
            return new ExportService(new ExportJobFile { Type = type, Timeout = 60, Tasks = tasks });
        }

        [Fact]
        public void PdfJobReachesTheServiceWithEveryTaskInOrder()
        {
            WriteConfig("", "");
            ExportService service = Job(ExportJob.Type.PDF, Task("<p>First part</p>"), Task("<table><tr><td>Second</td><td>part</td></tr></table>"));
            String output = RunWorker(service, "1");

            Assert.Contains("Worker #1 start.", output);
            Assert.Null(service.Error);
            String pdf = Encoding.ASCII.GetString(service.Result);
            Assert.StartsWith("%PDF-", pdf);
            // PDF text strings are written in parentheses; the next check rules out a missing
            // first string, whose -1 would still pass this ordering.
            Assert.True(pdf.IndexOf("(First part)") < pdf.IndexOf("(Second part)"));
            Assert.True(pdf.IndexOf("(First part)") > 0);
        }

        [Fact]
        public void WorkerWithoutServiceSaysSoAndWithoutIdWorksAsMinusOne()
        {
            WriteConfig("", "");
            // No service is published here, so the worker reports the address it tried.
            Assert.Contains("Can't find Export Service at tcp://127.0.0.1:" + Port, RunWorker(null, "1"));

            ExportService service = Job(ExportJob.Type.PDF, Task("<p>text</p>"));
            String output = RunWorker(service, "");
            Assert.Contains("please specify work id", output);
            Assert.Contains("Worker #-1 start.", output);
            Assert.NotNull(service.Result);
        }

        [Fact]
        public void FailingExportReachesTheServiceAsItsMessage()
        {
            WriteConfig("", "");
            ExportService service = Job(ExportJob.Type.PDF, Task(null));
            RunWorker(service, "1");

            Assert.Null(service.Result);
            // Task(null) makes the exporter throw ArgumentNullException for html, and the worker
            // submits that message as Error.
            Assert.Contains("html", service.Error);
        }

        [Fact]
        public void XlsAndPptJobsReachTheServiceAsTheRefusedLicence()
        {
            WriteConfig("", "");
            foreach (ExportJob.Type type in new[] { ExportJob.Type.XLS, ExportJob.Type.PPT })
            {
                ExportService service = Job(type, Task("<table><tr><td>1</td></tr></table>"));
                RunWorker(service, "1");
                Assert.Null(service.Result);
                Assert.Contains("license is invalid", service.Error);
            }
        }

        [Fact]
        public void PluginRewritesTheResultOrItsLoadFailureIsSubmitted()
        {
            // Pointing PluginPath at this test assembly makes the worker load AESPlugin from it.
            WriteConfig("", typeof(AESPlugin).Assembly.Location);
            ExportService service = Job(ExportJob.Type.PDF, Task("<p>text</p>"));
            RunWorker(service, "1");
            // The result is the plugin's text, not the PDF: file type PDF, report id 7, name
            // Report, owner owner.
            Assert.Equal("PDF 7 Report owner", Encoding.ASCII.GetString(service.Result));

            WriteConfig("", Path.Combine(Folder, "missing.dll"));
            service = Job(ExportJob.Type.PDF, Task("<p>text</p>"));
            RunWorker(service, "1");
            Assert.StartsWith("Can't load plugin dll, cause by ", service.Error);
        }
    }

    /// <summary>
    /// Exported ahead of the plugin: a type that can't be instantiated, which the worker passes by.
    /// </summary>
    public interface IExportedBesideThePlugin
    {
    }

    /// <summary>
    /// A plugin as the worker finds it: a class named *.AESPlugin with main.
    /// </summary>
    public class AESPlugin
    {
        public byte[] main(byte[] bytes, String fileType, int reportId, String reportName, int ownerId, String ownerName)
        {
            // The input bytes and ownerId are ignored, so the output shows only which other
            // arguments the worker passed.
            return Encoding.ASCII.GetBytes(fileType + " " + reportId + " " + reportName + " " + ownerName);
        }
    }
}
