/*
 * Hosts the background work as a Windows service. The constructor gives the service the same
 * configuration-specific name that Program and the installer use, and captures the executable's
 * file name and version. OnStart builds the loggers and the BackgroundService, wires its error
 * event and the process-wide unhandled-exception handler, and starts the work immediately or from
 * a one-shot timer. OnStop and OnShutdown share the logger, timer and backgroundService fields.
 * OnStop asks for a graceful stop before killing, while OnShutdown kills directly; both dispose
 * the background service, clear the field and unhook the handler.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Management;

using System.ServiceProcess;

using System.Configuration.Install;

using System.Threading;

using MEKM3;

using MekmDrivers;
using MekmBackgroundServices;

namespace MEKMService
{
    public partial class MobileEasykeyService : ServiceBase
    {
        /// <summary>
        /// Created in OnStart and used by every handler and stop path; OnShutdown casts it to
        /// ServiceLogger.
        /// </summary>
        private MekmBackgroundServices.IServiceLogger logger=null;
        private MekmBackgroundServices.IServiceLogger dbglogger=null;
        private MekmBackgroundServices.BackgroundService backgroundService=null;
        /// <summary>
        /// Held in a field so OnStop can cancel the one-shot delayed start, and so the timer isn't
        /// collected before it fires.
        /// </summary>
        private System.Threading.Timer StartTimer = null;
        private string version;
        private string filename;
        public MobileEasykeyService()
        {
            InitializeComponent();
            // The designer name is the base name; appending the suffix set by Main keeps it equal
            // to the name ProjectInstaller registered.
            if (ServiceSettings.ConfigName.Length>0) ServiceName += " (" + ServiceSettings.ConfigName + ")";
            System.Reflection.Assembly curAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Executable name without extension, passed on as MekmSqlSettings.ProgramName in
            // OnStart.
            filename = System.IO.Path.GetFileNameWithoutExtension(curAssembly.Location);

            System.Version v = curAssembly.GetName().Version;
            version = MEKM3.GlobalVersion.FormatFullDisplayVersion(v, "");
        }
        /// <summary>
        /// Returns the common application folder with a trailing backslash. Only when the folder is
        /// new does it add an Allow Modify rule for the built-in Users group; with InheritOnly that
        /// rule applies to the subfolders and files created inside, not to the folder itself. An
        /// existing folder's permissions are left as they are.
        /// </summary>
        private string GetConfigDir()
        {
            string configDir = Branding.GetCommonApplicationFolder() + "\\";
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
                DirectoryInfo dInfo = new DirectoryInfo(configDir);
                System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            return configDir;
        }

        protected override void OnStart(string[] args)
        {
            // Set before the try, so they are in place even when the rest of startup fails.
            MekmSqlSettings.ProgramData = true;
            MekmSqlSettings.ProgramName = this.filename;
            try
            {
                // Settings are reloaded on every start, so ErrorDir, MaxErrorCount and StartDelay
                // below reflect the current configuration.
                ServiceSettings.ResetSettings();

                logger = new ServiceLogger(this.ServiceName, this.version,ServiceSettings.Settings.ErrorDir, ServiceSettings.Settings.MaxErrorCount);
                dbglogger = new MekmBackgroundServices.DbgLogger("DBG", this.version);
                // Removed again at the end of OnStop and OnShutdown.
                System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                MekmAutoSums.IsService = true;
                // GetConfigDir runs here and creates the configuration folder on first start
                // before the background service receives its path.
                backgroundService = new MekmBackgroundServices.BackgroundService(this.version,ServiceSettings.ConfigName,GetConfigDir(),new MEKM3.MekmAutoSums(),logger,dbglogger);
                backgroundService.ErrorMessage += new EventHandler<MekmBackgroundServiceErrorEventArgs>(BackgroundService_ErrorMessage);
                // StartDelay is in seconds. A value of 0 or less starts the work synchronously
                // inside OnStart; a value of 30 makes the timer fire once after 30000 ms (period
                // Infinite) and call Start(false) on a thread-pool thread.
                int delay = ServiceSettings.Settings.StartDelay;
                if (delay <= 0)
                {
                    backgroundService.Start(false);
                }
                else
                {
                    this.StartTimer = new Timer(new TimerCallback(backgroundService.Start), false, delay * 1000, Timeout.Infinite);
                    logger.WriteLn(System.Diagnostics.EventLogEntryType.Information, string.Format("Start delay {0} seconds", delay.ToString()));
                }
            }
            catch (Exception exception)
            {
                // logger may still be null if the failure came from reloading settings or from
                // building the logger, hence the null-conditional calls.
                logger?.WriteEx(exception);
                try
                {
                    MekmError.MekmErrorApi.ReportError(exception, 1, MekmError.ApiErrorTypes.Fatal, "service", MekmError.SourceCompanyTypes.Mekm);
                }
                catch (Exception exception2)
                {
                    logger?.WriteEx(exception2);
                }
                // Setting ExitCode and rethrowing lets the service control manager record the
                // start as failed.
                this.ExitCode = 1;
                throw;
            }
        }
        
        /// <summary>
        /// Every error event is written to the error log. Only InvalidLicense and WorkerError are
        /// also reported, with severity Error and Critical respectively; any other message type is
        /// just logged. A failure while reporting is logged rather than thrown out of the handler.
        /// </summary>
        private void BackgroundService_ErrorMessage(object sender, MekmBackgroundServiceErrorEventArgs e)
        {
            Exception ex = e.Ex;
            logger.WriteLn(System.Diagnostics.EventLogEntryType.Error, "BackgroundService_ErrorMessage",e);
            try
            {
                switch (e.MessageType)
                {
                    case WorkerMessageType.InvalidLicense:
                        MekmError.MekmErrorApi.ReportError(ex, 1, MekmError.ApiErrorTypes.Error, "Service", e.SourceCompany);
                        break;
                    case WorkerMessageType.WorkerError:
                        MekmError.MekmErrorApi.ReportError(ex, 1, MekmError.ApiErrorTypes.Critical, "Service", e.SourceCompany);
                        break;
                }
            }
            catch (Exception exception)
            {
                logger.WriteEx(exception);
            }
        }

        /// <summary>
        /// Last-chance handler for exceptions on any thread: it logs the exception and reports it
        /// as Critical with an empty source and unknown company, and a reporting failure is only
        /// logged.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            logger.WriteLn(System.Diagnostics.EventLogEntryType.Error, "CurrentDomain_UnhandledException",ex);
            try
            {
                MekmError.MekmErrorApi.ReportError(ex, 1, MekmError.ApiErrorTypes.Critical, "", MekmError.SourceCompanyTypes.Unknown);
            }
            catch (Exception exception)
            {
                logger.WriteEx(exception);
            }
        }
        
        /// <summary>
        /// System shutdown skips the graceful Stop. The logger enters shutdown mode first, then the
        /// work is killed and awaited for at most 25 × 200 ms = 5 seconds, after which Dispose runs
        /// regardless.
        /// </summary>
        protected override void OnShutdown()
        {
            ((ServiceLogger)logger).EnterShutDownMode();
            if (backgroundService != null)
            {
                try
                {
                    backgroundService.Kill();
                    for (int i = 0; i < 25; i++)
                    {
                        if (backgroundService.CountRunningOrders <= 0) break;
                        System.Threading.Thread.Sleep(200);
                    }
                    backgroundService.Dispose();
                }
                catch (Exception exception)
                {
                    logger.WriteEx(exception);
                    try
                    {
                        MekmError.MekmErrorApi.ReportError(exception, 1, MekmError.ApiErrorTypes.Error, "service", MekmError.SourceCompanyTypes.Mekm);
                    }
                    catch (Exception exception2)
                    {
                        logger.WriteEx(exception2);
                    }
                }
                finally
                {
                    // Cleared in finally even after an error, so a later OnStop finds nothing to
                    // stop.
                    backgroundService = null;
                }
            }

            try
            {
                System.AppDomain.CurrentDomain.UnhandledException -= new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch
            { }
            base.OnShutdown();
        }

        protected override void OnStop()
        {
            if (backgroundService != null)
            {
                try
                {
                    logger.WriteLn(System.Diagnostics.EventLogEntryType.Information, "stopping");
                    // The timer is cancelled first so a pending delayed start can't fire after
                    // Stop has been issued.
                    if (this.StartTimer != null)
                    {
                        this.StartTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.StartTimer.Dispose();
                        this.StartTimer = null;
                    }
                    // Graceful phase: request a stop, call DestroyK, then poll up to 40 × 250 ms =
                    // 10 seconds for running orders to drain; anything still running only produces
                    // a warning here.
                    backgroundService.Stop();
                    MekmAes.MekmCrypt.DestroyK();
                    for (int i = 0; i < 40; i++)
                    {
                        if (backgroundService.CountRunningOrders <= 0) break;
                        System.Threading.Thread.Sleep(250);
                    }
                    if (backgroundService.CountRunningOrders > 0)
                    {
                        logger.WriteLn(System.Diagnostics.EventLogEntryType.Warning, "Stop timeout! Kill now...");
                    }
                }
                catch (Exception exception)
                {
                    logger.WriteEx(exception);
                    try
                    {
                        MekmError.MekmErrorApi.ReportError(exception, 1, MekmError.ApiErrorTypes.Error, "service", MekmError.SourceCompanyTypes.Mekm);
                    }
                    catch (Exception exception2)
                    {
                        logger.WriteEx(exception2);
                    }
                }
                // The kill phase runs even when the graceful phase threw or already drained
                // everything. It waits at most another 25 × 200 ms = 5 seconds and logs how many
                // orders were still running before Dispose.
                try
                {
                    backgroundService.Kill();
                    for (int i = 0; i < 25; i++)
                    {
                        if (backgroundService.CountRunningOrders <= 0) break;
                        System.Threading.Thread.Sleep(200);
                    }
                    int countOrders = backgroundService.CountRunningOrders;
                    if (countOrders > 0)
                    {
                        logger.WriteLn(System.Diagnostics.EventLogEntryType.Error, string.Format("Kill timeout! {0} orders left.", countOrders.ToString()));
                    }
                    backgroundService.Dispose();
                }
                catch (Exception exception)
                {
                    logger.WriteEx(exception);
                    try
                    {
                        MekmError.MekmErrorApi.ReportError(exception, 1, MekmError.ApiErrorTypes.Error, "service", MekmError.SourceCompanyTypes.Mekm);
                    }
                    catch (Exception exception2)
                    {
                        logger.WriteEx(exception2);
                    }
                }
                finally
                {
                    backgroundService = null;
                }
            }
            // Runs whether or not a background service existed, so the handler added in OnStart is
            // removed even after a failed start.
            try
            {
                System.AppDomain.CurrentDomain.UnhandledException -= new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch { }
        }
    }
}
