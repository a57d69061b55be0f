// Stand-in for the export service (AnalyzerExportService.exe), which is another program and not in
// this repository. It reads one job from an XML file, serves it to the first worker that asks,
// writes the submitted bytes to the result file or prints the submitted error, and ends.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Xml.Serialization;
using AnalyzerExportFramework;

namespace AnalyzerExportService
{
    /// <summary>
    /// The job file: &lt;ExportJobFile&gt;&lt;Type&gt;PDF&lt;/Type&gt;&lt;Timeout&gt;60&lt;/Timeout&gt;
    /// &lt;Tasks&gt;&lt;ExportTask&gt;&lt;html&gt;…&lt;/html&gt;…&lt;/ExportTask&gt;&lt;/Tasks&gt;&lt;/ExportJobFile&gt;
    /// </summary>
    public class ExportJobFile
    {
        public ExportJob.Type Type;
        public int Timeout;
        public ExportTask[] Tasks;
    }

    public class ExportService : ExportRemoting
    {
        private ExportJobFile job;
        public byte[] Result;
        public String Error;
        public ManualResetEvent Submitted = new ManualResetEvent(false);

        public ExportService(ExportJobFile job)
        {
            this.job = job;
        }

        public override void GetJob(int workerId, out ExportJob.Type type, out ExportTask[] tasks, out int timeout)
        {
            lock (this)
            {
                type = job.Type;
                timeout = job.Timeout;
                tasks = job.Tasks;
                // The job goes to the first worker that asks; later ones find none pending.
                job.Tasks = null;
            }
            if (tasks != null)
                Console.WriteLine("Job sent to worker #" + workerId);
        }

        public override void SubmitJob(int workerId, byte[] result, String error)
        {
            Result = result;
            Error = error;
            Submitted.Set();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Listens at the port on the TcpServer setting's address (127.0.0.1 when unset) and
        /// serves the service there.
        /// </summary>
        public static void Serve(ExportService service, int port)
        {
            if (ChannelServices.GetChannel("ExportService") == null)
            {
                String server = AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", "TcpServer");
                Hashtable properties = new Hashtable();
                properties["name"] = "ExportService";
                properties["port"] = port;
                properties["bindTo"] = String.IsNullOrEmpty(server) ? "127.0.0.1" : server;
                ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
            }
            RemotingServices.Marshal(service, ExportRemoting.ObjectUri);
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: AnalyzerExportService.exe <job.xml> <result-file>");
                return;
            }
            ExportJobFile job;
            using (FileStream file = File.OpenRead(args[0]))
            {
                job = (ExportJobFile)new XmlSerializer(typeof(ExportJobFile)).Deserialize(file);
            }
            String port = AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", "TcpPort");
            if (String.IsNullOrEmpty(port)) port = "2005";

            ExportService service = new ExportService(job);
            ExportService.Serve(service, Int32.Parse(port));
            Console.WriteLine("Export service waiting for a worker on port " + port);
            service.Submitted.WaitOne();
            if (service.Error != null)
            {
                Console.WriteLine("Export failed: " + service.Error);
            }
            else
            {
                File.WriteAllBytes(args[1], service.Result ?? new byte[0]);
                Console.WriteLine("Result written to " + args[1]);
            }
        }
    }
}
