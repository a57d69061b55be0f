using System;

namespace AnalyzerExportFramework
{
    /// <summary>
    /// The export service's remote object as the worker sees it. The service implements it.
    /// </summary>
    public abstract class ExportRemoting : MarshalByRefObject
    {
        public const String ObjectUri = "ExportRemoting";

        /// <summary>
        /// Null tasks means that no job is pending.
        /// </summary>
        public abstract void GetJob(int workerId, out ExportJob.Type type, out ExportTask[] tasks, out int timeout);

        /// <summary>
        /// A null error marks success; a failure sends a null result and the message.
        /// </summary>
        public abstract void SubmitJob(int workerId, byte[] result, String error);
    }
}
