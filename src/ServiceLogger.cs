/*
 * Writes errors as text files into an error directory, one file per second of wall-clock time, and
 * at construction trims that directory down to the newest files. Every public write method takes
 * the same lock and decides whether the entry deserves a file. All of them funnel into
 * WriteErrorFile, which builds a header with service name, version, driver file version and
 * timestamp, followed by the message and the exception text.
 */
using System;

using System.Text;
using System.Diagnostics;
using System.IO;

using MekmBackgroundServices;
using System.Reflection;
using RIE.Easykey.NetManager.Driver;


namespace MEKMService
{
    public class ServiceLogger : IServiceLogger
    {
        /// <summary>
        /// Upper bound on kept .txt files: 0 disables pruning, and a negative value also stops
        /// WriteErrorFile from writing anything.
        /// </summary>
        private int maxErrorCount=50;
        
        private string serviceName;
        private string serviceVersion;
        private string errorDirectory;
        private object syncLogger = new object();
        /// <summary>
        /// Volatile, so the value set by EnterShutDownMode on one thread is visible to the others.
        /// </summary>
        private volatile bool shutdown = false;

        public ServiceLogger(string ServiceName, string ServiceVersion, string ErrorDirectory,int MaxErrorCount)
        {
            this.serviceName = ServiceName;
            this.serviceVersion = ServiceVersion;
            this.errorDirectory = ErrorDirectory;
            this.maxErrorCount = MaxErrorCount;
            // A failure to create the directory is ignored; WriteErrorFile later checks that it
            // exists and otherwise writes nothing.
            if (!Directory.Exists(ErrorDirectory))
            {
                try
                {
                    Directory.CreateDirectory(ErrorDirectory);
                }
                catch { }
            }
            try
            {
                if (maxErrorCount > 0 && Directory.Exists(this.errorDirectory))
                {
                    string[] files = Directory.GetFiles(this.errorDirectory, "*.txt", SearchOption.TopDirectoryOnly);
                    if (files.Length > maxErrorCount)
                    {
                        // File names are yyyy-MM-dd-HH-mm-ss stamps, so sorting by name puts the
                        // oldest first: with 53 files and a limit of 50, the first three are
                        // deleted.
                        Array.Sort<string>(files);
                        for (int i = 0; i < files.Length - maxErrorCount; i++)
                        {
                            try
                            {
                                File.Delete(files[i]);
                            }
                            catch { break; }  // no further delete tries
                        }
                    }
                }
            }
            catch { }
        }
        public void EnterShutDownMode()
        {
            shutdown = true;
        }
        public void WriteLn(string str)
        {
        }
        public void WriteLn(System.Diagnostics.EventLogEntryType LogType, string str)
        {
            WriteLn(LogType, str, (System.Exception)null);
        }

        public void WriteLn(System.Diagnostics.EventLogEntryType LogType, string str, MekmBackgroundServiceErrorEventArgs e)
        {
            lock (this.syncLogger)
            {
                // Writes for errors and warnings, or at any level when the event carries an
                // exception or a trace; the exception text wins over the trace.
                if (LogType == System.Diagnostics.EventLogEntryType.Error || LogType == System.Diagnostics.EventLogEntryType.Warning || e.Ex!=null || e.Trace!=null)
                {
                    WriteErrorFile(str,e.Ex==null?e.Trace:e.Ex.ToString());
                }
            }
        }

        public void WriteLn(System.Diagnostics.EventLogEntryType LogType, string str, System.Exception ex)
        {
            lock (this.syncLogger)
            {
                if (LogType == System.Diagnostics.EventLogEntryType.Error || LogType == System.Diagnostics.EventLogEntryType.Warning || ex != null)
                {
                    WriteErrorFile(str, ex==null?null:ex.ToString());
                }
            }
        }

        public void WriteLn(System.Diagnostics.EventLogEntryType LogType, string str, MekmBackgroundServiceErrorEventArgs e, int ErrorNum)
        {
            lock (this.syncLogger)
            {
                // Stricter than the event overload above: only Error entries, and only when an
                // exception or trace is present.
                if (LogType == System.Diagnostics.EventLogEntryType.Error && (e.Ex!=null || e.Trace!=null))
                {
                    WriteErrorFile(str, e.Ex == null ? e.Trace : e.Ex.ToString());
                }
            }
        }
        public void WriteEx(Exception ex)
        {
            lock (this.syncLogger)
            {
                WriteErrorFile(ex.Message, ex==null?null:ex.ToString());
            }
        }
        private void WriteErrorFile(string str, string ex)
        {
            WriteErrorFile(str, ex, "", null);
        }
        /// <summary>
        /// The second block appears only when str2 or ex2 is given; the two-argument overload
        /// passes "" and null, so entries written through it have a single block.
        /// </summary>
        private void WriteErrorFile(string str, string ex, string str2,string ex2)
        {
            if (this.maxErrorCount < 0) return;
            string DriverVersion="";
            try
            {
                // The version comes from the AssemblyFileVersion attribute of the assembly
                // containing RieDriver; if it can't be read, its header line is left out.
                DriverVersion = (Assembly.GetAssembly(typeof(RieDriver)).GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0] as AssemblyFileVersionAttribute).Version;
            }
            catch { }
            StringBuilder sb=new StringBuilder();
            sb.Append(this.serviceName);
            sb.Append(" ");
            sb.AppendLine(this.serviceVersion);
            sb.AppendLine("---------------------------");
            if (DriverVersion != "")
            {
                sb.AppendLine("NetManager.dll (" + DriverVersion + ")");
                sb.AppendLine("---------------------------");
            }
            sb.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("---------------------------");
            // Line endings are normalised to CRLF: a message with a bare LF and one with CRLF both
            // end up with CRLF between the lines.
            sb.AppendLine(str.Replace("\r\n","\n").Replace("\n","\r\n"));
            sb.AppendLine("---------------------------");
            if (ex != null) sb.AppendLine(ex);
            if (str2 != "" || ex2!=null)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("===========================");
                sb.AppendLine("===========================");
                if (str2 != "")
                {
                    sb.AppendLine(str2.Replace("\r\n","\n").Replace("\n","\r\n"));
                    sb.AppendLine("---------------------------");
                }
                if (ex2 != null) sb.AppendLine(ex2);
            }
            try
            {
                if (Directory.Exists(this.errorDirectory))
                {
                    // The directory path is concatenated directly, so it has to end with a
                    // separator; append mode puts two entries from the same second into one file.
                    using (StreamWriter stream = new StreamWriter(this.errorDirectory + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt", true))
                    {
                        stream.WriteLine(sb.ToString());
                        stream.Flush();
                    }
                }
            }
            catch { }
        }
    }
}
