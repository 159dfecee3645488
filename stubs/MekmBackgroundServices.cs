// Stand-in for the MekmBackgroundServices library. Its order engine can't be had here and would outgrow
// all its callers: orders run only under a valid licence, none can be had here, so BackgroundService
// always refuses the licence and starts no order.
using System;
using System.Diagnostics;

namespace MekmBackgroundServices
{
    public interface IServiceLogger
    {
        void WriteLn(EventLogEntryType LogType, string str);
        void WriteLn(EventLogEntryType LogType, string str, MekmBackgroundServiceErrorEventArgs e);
        void WriteLn(EventLogEntryType LogType, string str, Exception ex);
        void WriteEx(Exception ex);
    }

    public enum WorkerMessageType { InvalidLicense, WorkerError }

    public class MekmBackgroundServiceErrorEventArgs : EventArgs
    {
        public Exception Ex { get; set; }
        public string Trace { get; set; }
        public WorkerMessageType MessageType { get; set; }
        public MekmError.SourceCompanyTypes SourceCompany { get; set; }
    }

    public class DbgLogger : IServiceLogger
    {
        private readonly string name;
        private readonly string version;

        public DbgLogger(string name, string version)
        {
            this.name = name;
            this.version = version;
        }

        public void WriteLn(EventLogEntryType LogType, string str)
        {
            Console.WriteLine("{0} {1} {2}: {3}", name, version, LogType, str);
        }

        public void WriteLn(EventLogEntryType LogType, string str, MekmBackgroundServiceErrorEventArgs e)
        {
            WriteLn(LogType, str + " " + (e.Ex == null ? e.Trace : e.Ex.ToString()));
        }

        public void WriteLn(EventLogEntryType LogType, string str, Exception ex)
        {
            WriteLn(LogType, ex == null ? str : str + " " + ex);
        }

        public void WriteEx(Exception ex)
        {
            WriteLn(EventLogEntryType.Error, ex.ToString());
        }
    }

    public class BackgroundService : IDisposable
    {
        private readonly string configName;
        private readonly IServiceLogger dbglogger;

        public event EventHandler<MekmBackgroundServiceErrorEventArgs> ErrorMessage;

        public BackgroundService(string version, string configName, string configDir, MEKM3.MekmAutoSums autoSums, IServiceLogger logger, IServiceLogger dbglogger)
        {
            this.configName = configName;
            this.dbglogger = dbglogger;
        }

        public int CountRunningOrders
        {
            get { return 0; }
        }

        public void Start(object state)
        {
            dbglogger.WriteLn(EventLogEntryType.Information, "start: no valid licence, no order started");
            ErrorMessage?.Invoke(this, new MekmBackgroundServiceErrorEventArgs
            {
                Ex = new Exception(string.Format("No valid licence for configuration '{0}'", configName)),
                MessageType = WorkerMessageType.InvalidLicense,
                SourceCompany = MekmError.SourceCompanyTypes.Mekm
            });
        }

        public void Stop()
        {
        }

        public void Kill()
        {
        }

        public void Dispose()
        {
        }
    }
}
