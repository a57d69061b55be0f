/*
 * Shared base for exporters. It holds a list of background export jobs, runs them in batches,
 * tracks when all of them have finished, and offers stream, file, config and licensing helpers.
 * Subclasses override Save, fill asyncThreads with ExportAsync jobs and call SmartStartThreads.
 * Each job sets Finished when its work ends and, as PDFAsync does, calls AsyncTaskCallback, which
 * raises asyncThreadsComplete once no job is unfinished. ExportAsync runs one task on its own
 * background thread through a subclass's Main, and the static license setters act once per
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;
using System.Threading;

using System.Drawing.Imaging;
using Aspose.Slides;

namespace AnalyzerExportFramework
{
    public abstract class Exporter
    {


        /// <summary>
        /// Jobs in start order; SmartStartThreads and AsyncTaskCallback both walk this list, so it
        /// has to be complete before threads start.
        /// </summary>
        protected List<ExportAsync> asyncThreads = new List<ExportAsync>();
        protected bool asyncThreadsComplete;
        public int timeout;
        /// <summary>
        /// Batch size for SmartStartThreads; the default -1, like 0 or 1, makes each job wait for
        /// the previous one to finish.
        /// </summary>
        public int EnableMultiCPU = -1;


        public Exporter() 
        {
        }

        private static string getAppSetting(string key)
        {             

            // The key is looked up in one service config file and, if it is absent there, in the
            // other.
            string result = AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", key);
            if (result == null)
            {
                result = AppKeyReader.getAppSetting("AnalyzerExportServer.exe.config", key);
            }
            return result;
        } 
        public void AsyncTaskCallback()
        {
            
            // Returns at the first unfinished job, so the flag is raised only by a call made once
            // every job has finished; nothing here resets it.
            foreach (ExportAsync async in asyncThreads)
            {
                if (!async.Finished)
                {
                    return;
                }
            }            
            asyncThreadsComplete = true;
        }
        /// <summary>
        /// Starts jobs in order and, each time EnableMultiCPU of them have started, polls every 400
        /// ms until that whole batch is finished before starting more. Example: with EnableMultiCPU
        /// = 2 and five jobs, jobs 1-2 and then 3-4 are awaited, and job 5 starts without a wait
        /// here.
        /// </summary>
        protected void SmartStartThreads()
        {
            List<ExportAsync> runningJobs = new List<ExportAsync>();
            int jobCount = 0;
            for (int i = 0; i < asyncThreads.Count; ++i)
            {
                asyncThreads[i].Start();
                jobCount++;
                runningJobs.Add(asyncThreads[i]);
                if (jobCount >= EnableMultiCPU)
                {
                    while (true)
                    {
                        Thread.Sleep(400);
                        bool allFinished = true;
                        foreach (ExportAsync runningJob in runningJobs)
                        {
                            if (!runningJob.Finished)
                            {
                                allFinished = false;
                            }
                        }
                        if (allFinished)
                        {
                            break;
                        }
                    }
                    jobCount = 0;
                    runningJobs.Clear();
                }
            }
        }

        public virtual byte[] Save(ExportTask[] tasks)
        {
            // The base exporter produces nothing; subclasses return the exported file's bytes.
            return null;
        }
        public void SaveStreamToFile(System.IO.Stream stream, String filename)
        {
            // Rewound before copying so the whole stream is written, and again afterwards so the
            // caller can read it from the start; File.Create overwrites an existing file.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            using (System.IO.Stream file =
                        System.IO.File.Create(filename))
            {
                Write(stream, file);
            }
            stream.Seek(0, System.IO.SeekOrigin.Begin);
        }

        public void Write(System.IO.Stream from, System.IO.Stream to)
        {
            // Copies one byte at a time from the current position until ReadByte returns -1 at the
            // end of the stream.
            for (int b = from.ReadByte(); b != -1; b = from.ReadByte())
            {
                to.WriteByte((byte)b);
            }
        }
        public static void debugOutput(String text)
        {
            // Each call overwrites the same fixed file, so only the latest text survives;
            // File.CreateText throws if its folder does not exist.
            System.IO.StreamWriter writer = System.IO.File.CreateText("c:\\ExportDebugOutput\\debugExport.html");
            try
            {
                writer.WriteLine(text);
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }


        /// <summary>
        /// Per-process flags so that each library's license is applied at most once.
        /// </summary>
        private static bool ExcelLicensed = false;
        private static bool PPTLicensed = false;
        public static void SetExcelLicence()
        {
            if (ExcelLicensed) {
                return;
            }
            try {
                String licenseXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n            <License>\r\n              <Data>\r\n                <LicensedTo>Example Licensee Ltd</LicensedTo>\r\n                <EmailTo>licensing@licensee.example</EmailTo>\r\n                <LicenseType>Developer OEM</LicenseType>\r\n                <LicenseNote>Limited to 1 developer.</LicenseNote>\r\n                <OrderID>ORDER-ID-PLACEHOLDER</OrderID>\r\n                <UserID>USER-ID-PLACEHOLDER</UserID>\r\n                <OEM>This is a redistributable license</OEM>\r\n                <Products>\r\n                  <Product>Aspose.Total for .NET</Product>\r\n                </Products>\r\n                <EditionType>Enterprise</EditionType>\r\n                <SerialNumber>SERIAL-NUMBER-PLACEHOLDER</SerialNumber>\r\n                <SubscriptionExpiry>SUBSCRIPTION-EXPIRY-PLACEHOLDER</SubscriptionExpiry>\r\n                <LicenseVersion>3.0</LicenseVersion>\r\n                <LicenseInstructions>http://www.aspose.com/corporate/purchase/license-instructions.aspx</LicenseInstructions>\r\n              </Data>\r\n              <Signature>SIGNATURE-PLACEHOLDER</Signature>\r\n            </License>";
                MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(licenseXml));
                Aspose.Cells.License license = new Aspose.Cells.License();
                license.SetLicense(stream);
            } finally {
               // Set in finally, so even a failed SetLicense marks the license as done: the
               // exception reaches the first caller, and later calls return without retrying.
               ExcelLicensed = true;
            }
            
        }
        public static void SetPPTLicence()
        {
            if (PPTLicensed) {
                return;
            }
            try {
                String licenseXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n            <License>\r\n              <Data>\r\n                <LicensedTo>Example Licensee Ltd</LicensedTo>\r\n                <EmailTo>licensing@licensee.example</EmailTo>\r\n                <LicenseType>Developer OEM</LicenseType>\r\n                <LicenseNote>Limited to 1 developer.</LicenseNote>\r\n                <OrderID>ORDER-ID-PLACEHOLDER</OrderID>\r\n                <UserID>USER-ID-PLACEHOLDER</UserID>\r\n                <OEM>This is a redistributable license</OEM>\r\n                <Products>\r\n                  <Product>Aspose.Total for .NET</Product>\r\n                </Products>\r\n                <EditionType>Enterprise</EditionType>\r\n                <SerialNumber>SERIAL-NUMBER-PLACEHOLDER</SerialNumber>\r\n                <SubscriptionExpiry>SUBSCRIPTION-EXPIRY-PLACEHOLDER</SubscriptionExpiry>\r\n                <LicenseVersion>3.0</LicenseVersion>\r\n                <LicenseInstructions>http://www.aspose.com/corporate/purchase/license-instructions.aspx</LicenseInstructions>\r\n              </Data>\r\n              <Signature>SIGNATURE-PLACEHOLDER</Signature>\r\n            </License>";
                MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(licenseXml));
                Aspose.Slides.License license = new Aspose.Slides.License();
                license.SetLicense(stream);
            } finally {
                // Same once-only rule as the Cells license: failures are not retried.
                PPTLicensed = true;
            }
        }
    }

    /// <summary>
    /// Base for one export job on its own background thread. Subclasses put the work in Main and
    /// must set Finished when it ends, or the batch waits in SmartStartThreads never return.
    /// </summary>
    public abstract class ExportAsync
    {
        protected Thread thread;
        protected bool finished = false;
        protected Exception error = null;
        protected ExportTask task = null;
        protected int timeout;

        public ExportAsync(ExportTask task, int timeout)
        {
            this.task = task;
            this.timeout = timeout;
            // The thread is created once here, so Start may be called only once per job; a second
            // Thread.Start throws.
            this.thread = new Thread(Main);
            // Background, so an unfinished job does not keep the process alive.
            this.thread.IsBackground = true;
            this.thread.Priority = ThreadPriority.Normal;
        }
        protected abstract void Main();

        public void Start()
        {
            // Cleared before the thread runs, so a poll cannot see a stale true.
            Finished = false;
            this.thread.Start();
        }
        public bool Finished
        {
            get
            {
                return finished;
            }
            set
            {
                this.finished = value;
            }
        }
        public Exception Error
        {
            get
            {
                return error;
            }
            set
            {
                this.error = value;
            }
        }
    }
}
