/*
 * Runs a console worker that connects to the export service over remoting, takes one job for its
 * worker id, exports it and submits the outcome. Main polls after a one-second pause through
 * checkJob. checkJob passes the job to process, which picks an exporter by job type, sets its CPU
 * and timeout options, and may pass the bytes through a plugin DLL via ExecutePlugin. Every
 * outcome goes back through SubmitJob: either bytes with a null message, or null bytes with an
 * error text. The static connection array and remoting proxy are shared by all calls.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using AnalyzerExportFramework;

namespace AnalyzerExportWorker
{
    class Program
    {
        static int workerId = -1;
        static ExportRemoting remoting;
        /// <summary>
        /// Filled by a static initializer, so it runs before Main. InitConnection also assigns this
        /// field itself and returns the same one-element array.
        /// </summary>
        static ExportConnection[] conn = InitConnection();

        #region getAppSetting
        /// <summary>
        /// Looks in the service's config first and falls back to the server's config only when the
        /// first lookup gives null, so a key in both takes the service value.
        /// </summary>
        private static String getAppSetting(string key)
        {
            String value = AnalyzerExportFramework.AppKeyReader.getAppSetting("AnalyzerExportService.exe.config", key);
            if (value == null)
            {
                value = AnalyzerExportFramework.AppKeyReader.getAppSetting("AnalyzerExportServer.exe.config", key);
            }
            return value;
        }
        #endregion

        private static ExportConnection[] InitConnection()
        {
            string server = getAppSetting("TcpServer");
            // A missing or empty setting falls back to the local machine and port 2005.
            if (server == null || server.Length == 0) server = "127.0.0.1";

            string port = getAppSetting("TcpPort");
            if (port == null || port.Length == 0) port = "2005";

            Console.WriteLine("connect to " + server + ":" + port);
            conn = new ExportConnection[1];
            conn[0] = new ExportConnection(server, port);
            return conn;
        }

        static void Main(string[] args)
        {
            try
            {
                // If the argument is missing or not a number, the error is only printed and
                // workerId stays -1, which is still sent to the service.
                workerId = Int32.Parse(args[0]);
            }
            catch (Exception)
            {
                Console.WriteLine("please specify work id");
            }

            remoting = ExportClient.GetInstance(conn);
            // A null instance means no service answered at the configured address, so the worker
            // exits without polling.
            if (remoting == null)
            {
                Console.WriteLine("Can't find Export Service at " + conn[0].Service);
                return;
            }
            Console.WriteLine(conn[0].Service + " connected.");
            Console.WriteLine("Worker #" + workerId + " start.");

            // checkJob returns true on every path and exceptions also break, so the loop ends
            // after its first pass. Each run of the worker handles at most one job.
            while (true)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                    if (checkJob()) break;
                }
                catch (SocketException se)
                {
                    Console.WriteLine(se.Message);
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    break;
                }
            }
        }
        private static bool checkJob()
        {
            ExportJob.Type type;
            ExportTask[] tasks;
            int timeout;
            // The three out values describe the job assigned to this worker id. Null tasks means
            // there is nothing to do.
            remoting.GetJob(workerId, out type, out tasks, out timeout);

            if (tasks == null)
            {
                return true;
            }
            else
            {
                try
                {
                    byte[] result = process(type, tasks, timeout);
                    remoting.SubmitJob(workerId, result, null);
                    return true;
                }
                catch (OutOfMemoryException)
                {
                    remoting.SubmitJob(workerId, null, "Analyzer Export Service Out Of Memory, Please make Report smaller or Add more memory to the Analyzer Export Service");
                    return true;
                }
                catch (Exception ex)
                {
                    remoting.SubmitJob(workerId, null, ex.Message);
                    return true;
                }
            }
        }
        static byte[] process(ExportJob.Type type, ExportTask[] tasks, int timeout)
        {
            Exporter exporter = null;
            switch (type)
            {
                case ExportJob.Type.PDF:
                    exporter = new PDFExporter();
                    break;
                case ExportJob.Type.XLS:
                    exporter = new ExcelExporter();
                    break;
                case ExportJob.Type.JPG:
                    exporter = new JPGExporter();
                    break;
                case ExportJob.Type.PPT:
                    exporter = new PPTExporter();
                    break;
            }
            //enable MultiCPU, kept between 1 and 8
            String enableMultiCPU = getAppSetting("EnableMultiCPU");
            // The clamp runs only when the setting is present. For example, "16" becomes 8 and "0"
            // becomes 1. If the text does not parse, the exporter keeps its own value, and that
            // value is then clamped.
            if (!String.IsNullOrEmpty(enableMultiCPU))
            {
                int multiCPU = 0;
                if (Int32.TryParse(enableMultiCPU, out multiCPU))
                {
                    exporter.EnableMultiCPU = multiCPU;
                }
                if (exporter.EnableMultiCPU < 1) exporter.EnableMultiCPU = 1;
                if (exporter.EnableMultiCPU > 8) exporter.EnableMultiCPU = 8;
            }

            // The timeout from the service must be set before Save, which produces the exported
            // bytes.
            exporter.timeout = timeout;
            byte[] bytes = exporter.Save(tasks);

            //plugin to convert the exported file to others.
            String config = getAppSetting("PluginPath");
            if (!String.IsNullOrEmpty(config))
            {
                //send some info to the plugin;
                int reportId = -1;
                String reportName = string.Empty;
                int ownerId = -1;
                String ownerName = string.Empty;
                // Plugin metadata comes only from the first task. With no tasks, the plugin
                // receives -1 ids and empty names.
                if (tasks.Length > 0)
                {
                    ExportTask task = tasks[0];
                    reportId = task.ReportId;
                    reportName = task.reportName;
                    ownerId = task.OwnerId;
                    ownerName = task.OwnerName;
                }
                bytes = ExecutePlugin(config, bytes, type, reportId, reportName, ownerId, ownerName);
            }


            return bytes;
        }

        private static byte[] ExecutePlugin(String pluginPath, byte[] bytes, ExportJob.Type exportType, int reportId, String reportName, int ownerId, String ownerName)
        {
            String fileType = null;
            // Maps the job type to the text tag the plugin receives. Any other type leaves it
            // null.
            switch (exportType)
            {
                case ExportJob.Type.PDF: fileType = "PDF"; break;
                case ExportJob.Type.XLS: fileType = "XLS"; break;
                case ExportJob.Type.JPG: fileType = "JPG"; break;
                case ExportJob.Type.PPT: fileType = "PPT"; break;
            }

            System.Reflection.Assembly assembly = null;
            try
            {
                assembly = System.Reflection.Assembly.LoadFile(pluginPath);
            }
            catch (Exception e)
            {
                // Wraps load failures so the message submitted to the service names the plugin
                // load step.
                throw new Exception("Can't load plugin dll, cause by " + e.Message);
            }

            Boolean hasAppPlugin = false;
            foreach (Type type in assembly.GetExportedTypes())
            {
                // Matching uses the type's ToString, the full type name that an instance's
                // default ToString gives, and the first match wins. Only the match is instantiated,
                // with a parameterless constructor, so other exported types need none.
                if (type.ToString().IndexOf(".AESPlugin") != -1)
                {
                    object plugin = Activator.CreateInstance(type);
                    try
                    {
                        hasAppPlugin = true;
                        // The plugin's main is called by reflection with six arguments in this
                        // order: bytes, file type, report id, report name, owner id and owner
                        // name. Its result replaces the exported bytes.
                        return (byte[])type.InvokeMember("main", System.Reflection.BindingFlags.InvokeMethod, null, plugin, new Object[] { bytes, fileType, reportId, reportName, ownerId, ownerName });
                    }
                    catch (Exception e)
                    {
                        // The exception raised by the invoked method usually arrives as the inner
                        // exception, so its message is appended after a <br> separator.
                        String innerMessage = e.InnerException != null ? e.InnerException.Message : string.Empty;
                        throw new Exception("Can't execute plugin , cause by " + e.Message + "<br>" + innerMessage);
                    }
                }
            }
            // Reached only when no exported type name contains ".AESPlugin". A match either
            // returns or throws.
            if (!hasAppPlugin) throw new Exception("Can't execute plugin , please make sure the plugin has class AESPlugin and function byte[] main(byte[] bytes,string fileType)");
            return null;
        }

    }
}
