using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace AnalyzerExportFramework
{
    public class ExportClient
    {
        /// <summary>
        /// Returns the remote object of the first connection that answers, or null when none does.
        /// </summary>
        public static ExportRemoting GetInstance(ExportConnection[] connections)
        {
            if (ChannelServices.GetChannel("tcp") == null)
            {
                ChannelServices.RegisterChannel(new TcpChannel(), false);
            }
            foreach (ExportConnection conn in connections)
            {
                try
                {
                    ExportRemoting remoting = (ExportRemoting)Activator.GetObject(typeof(ExportRemoting), conn.Service);
                    // The proxy connects only on a call, so one remote call tells whether the
                    // service is there.
                    remoting.GetLifetimeService();
                    return remoting;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
