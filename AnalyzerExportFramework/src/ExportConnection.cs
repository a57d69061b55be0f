using System;

namespace AnalyzerExportFramework
{
    public class ExportConnection
    {
        /// <summary>
        /// The address of the export service's remote object.
        /// </summary>
        public String Service;

        public ExportConnection(String server, String port)
        {
            Service = "tcp://" + server + ":" + port + "/" + ExportRemoting.ObjectUri;
        }
    }
}
