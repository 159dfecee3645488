/*
 * Runs as a Windows service process when started without arguments, and registers or removes that
 * service when started with -install or -uninstall. Main first widens the allowed TLS versions. It
 * then reads an optional .dat file beside the executable, whose first line extends the shared
 * static ServiceName and ServiceSettings.ConfigName, so the name is settled before any installer
 * or controller is built. Program's helpers drive AssemblyInstaller and ServiceController by that
 * name. ProjectInstaller, created by the installer machinery, copies the same name and handles an
 * existing registration by stopping it, comparing executable paths over WMI and deleting it if it
 * points elsewhere.
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Net;
using System.Globalization;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;


using MEKM3;
using MekmDrivers;
using MekmBackgroundServices;
using RIE.Easykey.NetManager.Driver;

namespace MEKMService
{
    internal static class Program
    {
        /// <summary>
        /// Base name shared by Main, the Program helpers and ProjectInstaller; Main may append a
        /// configuration suffix before any of them read it.
        /// </summary>
        internal static string ServiceName = "Mobile Easykey Service";
        static void Main(string[] args)
        {
            try
            {
                // Runtimes that don't know TLS 1.3 reject this assignment with
                // NotSupportedException, and the catch then falls back to TLS 1.0 through 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }
            catch (NotSupportedException)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            // Built from the running assembly's full path, lowercased, with its extension swapped:
            // C:\Svc\App.exe gives c:\svc\app.dat.
            string configFile = Path.ChangeExtension(Path.GetFullPath(Assembly.GetExecutingAssembly().Location).ToLower().TrimEnd('\\'), "dat");
            string configName = "";
            if (File.Exists(configFile))
            {
                using (StreamReader sr = new StreamReader(configFile))
                {
                    // Only the first line counts, trimmed; an empty file yields an empty name.
                    configName = (sr.ReadLine() ?? "").Trim();
                }
                // A first line of Site2 turns the name into the base name plus " (Site2)", so
                // copies with different .dat files register and run under different service names;
                // ConfigName is stored even when it is empty.
                if (configName.Length > 0) ServiceName += " (" + configName + ")";
                ServiceSettings.ConfigName = configName;
            }
            // No arguments is the service start path: an optional language file may set the
            // culture, then control goes to ServiceBase.Run.
            if (args.Length == 0)
            {
                // The optional .lng file next to the executable forces the culture for this run;
                // only its first line is read, trimmed and lowercased.
                string cfgTestLangFile = Path.ChangeExtension(Path.GetFullPath(Assembly.GetExecutingAssembly().Location).ToLower().TrimEnd('\\'), "lng");
                if (File.Exists(cfgTestLangFile))
                {
                    using (StreamReader sr = new StreamReader(cfgTestLangFile))
                    {
                        string sLang = (sr.ReadLine() ?? "").Trim().ToLowerInvariant();
                        // Only de and en are recognised; any other value, or an empty line, leaves
                        // the current culture in place.
                        switch (sLang)
                        {
                            case "de":
                                {
                                    CultureInfo.CurrentCulture = new CultureInfo("de-de", false);
                                    CultureInfo.CurrentUICulture = new CultureInfo("de-de", false);
                                }
                                break;
                            case "en":
                                {
                                    CultureInfo.CurrentCulture = new CultureInfo("en-us", false);
                                    CultureInfo.CurrentUICulture = new CultureInfo("en-us", false);
                                }
                                break;
                        }
                    }
                }
                // Blocks until the service stops; MobileEasykeyService appends the same ConfigName
                // suffix to its own ServiceName, so it matches the registered name.
                System.ServiceProcess.ServiceBase.Run(new MobileEasykeyService());
            }
            else if (args.Length > 0)
            {
                // Only the first argument is checked; any value other than these two switches
                // makes the process exit without doing anything.
                switch (args[0])
                {
                    // StartService returns early unless the service is registered, so it has to
                    // follow InstallService; for the same reason the service is stopped before its
                    // registration is removed.
                    case "-install":
                        InstallService();
                        StartService();
                        break;
                    case "-uninstall":
                        StopService();
                        UninstallService();
                        break;
                }
            }
        }
        /// <summary>
        /// ServiceController doesn't check the name on construction. Reading Status throws for a
        /// name the service control manager doesn't know, and any such exception is taken as not
        /// installed.
        /// </summary>
        private static bool IsInstalled()
        {
            using (ServiceController controller =
                new ServiceController(ServiceName))
            {
                try
                {
                    ServiceControllerStatus status = controller.Status;
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        private static bool IsRunning()
        {
            using (ServiceController controller =
                new ServiceController(ServiceName))
            {
                if (!IsInstalled()) return false;
                return (controller.Status == ServiceControllerStatus.Running);
            }
        }

        /// <summary>
        /// Runs the installers of the assembly that holds ProjectInstaller, with no command-line
        /// options; UseNewContext gives every run its own InstallContext.
        /// </summary>
        private static AssemblyInstaller GetInstaller()
        {
            AssemblyInstaller installer = new AssemblyInstaller(
                typeof(ProjectInstaller).Assembly, null);
            installer.UseNewContext = true;
            return installer;
        }

        /// <summary>
        /// Returns quietly if a service of this name already exists. Install and Commit share one
        /// state dictionary; if either throws, Rollback is tried with that state, its own failure
        /// is ignored, and the original exception is rethrown to Main.
        /// </summary>
        private static void InstallService()
        {
            if (IsInstalled()) return;
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch
                    {
                        try
                        {
                            installer.Rollback(state);
                        }
                        catch { }
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when no service of this name is registered; otherwise it runs the
        /// assembly's uninstallers and lets their exceptions reach Main.
        /// </summary>
        private static void UninstallService()
        {
            if (!IsInstalled()) return;
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Uninstall(state);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Starts the registered service if it isn't running and waits up to 10 seconds;
        /// WaitForStatus throws a timeout exception if Running isn't reached, and that propagates
        /// to Main.
        /// </summary>
        private static void StartService()
        {
            if (!IsInstalled()) return;

            using (ServiceController controller =
                new ServiceController(ServiceName))
            {
                try
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Counterpart of StartService: waits up to 10 seconds for Stopped, and a timeout or stop
        /// failure propagates, so -uninstall never reaches UninstallService in that case.
        /// </summary>
        private static void StopService()
        {
            if (!IsInstalled()) return;
            using (ServiceController controller =
                new ServiceController(ServiceName))
            {
                try
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
    
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Set only once base.Install has run in this instance. Commit and Rollback forward to the
        /// base installers only then, so an install that returned early doesn't commit or roll back
        /// anything through them.
        /// </summary>
        private bool installed=false;
        /// <summary>
        /// The designer sets the base name; overwriting both names here makes the installer
        /// register the configuration-specific name chosen in Main.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
            this.serviceInstaller1.DisplayName = Program.ServiceName;
            this.serviceInstaller1.ServiceName = Program.ServiceName;
        }
        /// <summary>
        /// Event log source used for every installer message, derived from the registered service
        /// name.
        /// </summary>
        private string EventLogName => serviceInstaller1.ServiceName + " Installer";

        public override void Install(IDictionary stateSaver)
        {
            // A false result means reading or stopping the existing service failed, which includes
            // the case where no service of this name exists. The path check is then skipped and
            // the service is installed directly.
            if (!StopService()) // stop proper service before old service is uninstalled
            {
                this.installed = true;
                base.Install(stateSaver);
                return;
            }
            string foundPath = "";
            string myPath = "";
            try
            {
                // Both paths are normalised the same way as in Main (full path, lowercase, no
                // trailing backslash), so the comparison ignores case and formatting.
                foundPath = Path.GetFullPath(GetServiceInstallPath()).ToLower().TrimEnd('\\');
                myPath = Path.GetFullPath(Assembly.GetExecutingAssembly().Location).ToLower().TrimEnd('\\');
            }
            catch
            {
                // Forces unequal values when either path can't be resolved, for example when
                // GetServiceInstallPath returned an empty string and GetFullPath throws. The old
                // registration is then removed and installation goes on.
                foundPath = "1";
                myPath = "2";
            }

            // The registered service already points at this executable: log and return without
            // base.Install, leaving installed false.
            if (foundPath == myPath)
            {
                EventLog.WriteEntry(EventLogName, "Service is already installed - Installation aborted");
                return;
            }
            // A service of the same name points at another executable; it is deleted through WMI
            // before the base installers register this one.
            this.UninstallService();
            this.installed = true;
            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {
            // Runs even when Install returned early, so a service already registered for this
            // executable is started again after Install's StopService halted it.
            StartService(); // start proper service after installation
            if (installed) base.Commit(savedState);

        }

        public override void Rollback(IDictionary savedState)
        {
            if (installed) base.Rollback(savedState);
        }

        /// <summary>
        /// StopService's result is ignored here. If the base uninstallers fail, the error is logged
        /// and the service is deleted directly through WMI, which rethrows if that fails too.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            StopService(); // stop proper service before uninstallation
            try
            {
                base.Uninstall(savedState);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(EventLogName,string.Format("base.Uninstall(savedState) - error: {0}", ex.Message));
                EventLog.WriteEntry(EventLogName, "start manual uninstall");
                this.UninstallService();
            }
        }

        public void UninstallService()
        {
            try
            {
                // Looks up the Win32_Service instance by its name and invokes its delete method;
                // success and failure are both written to the event log.
                using (ManagementObject service = new ManagementObject(new ManagementPath(String.Format("Win32_Service.Name='{0}'", serviceInstaller1.ServiceName))))
                {
                    service.InvokeMethod("delete", null, null);
                    EventLog.WriteEntry(EventLogName, "manual uninstall successful");
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(EventLogName,string.Format("manual uninstall - error: {0}",ex.Message));
                throw ex;
            }
        }
        /// <summary>
        /// Starts the service only when it is fully Stopped and doesn't wait for it to run; a
        /// failed start is logged, not thrown.
        /// </summary>
        private void StartService()
        {
            using (ServiceController sc = new ServiceController(this.serviceInstaller1.ServiceName))
            {
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        sc.Start();
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry(EventLogName, string.Format("start service - error: {0}", ex.Message));
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the service stopped within 15 seconds or wasn't running. Any
        /// exception, such as an unknown service name or a WaitForStatus timeout, is logged and
        /// gives false.
        /// </summary>
        private bool StopService()
        {
            try
            {
                using (ServiceController sc = new ServiceController(this.serviceInstaller1.ServiceName))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, new System.TimeSpan(0, 0, 0, 15));
                        return true;
                    }
                    else return true;
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(EventLogName, string.Format("stop service - error: {0}", ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Reads the service's command line (PathName) from WMI and reduces it to the executable
        /// path; any failure, including an unregistered name, yields an empty string.
        /// </summary>
        private string GetServiceInstallPath()
        {
            try
            {
                using (ServiceController sc = new ServiceController(this.serviceInstaller1.ServiceName))
                {
                    using (ManagementObject wmiService = new ManagementObject("Win32_Service.Name='" + sc.ServiceName + "'"))
                    {
                        wmiService.Get();

                        return TruncValue(wmiService["PathName"].ToString());
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Strips a quoted executable path out of a command line: "C:\Svc\App.exe" -x finds the
        /// closing quote at n = 15 and returns Substring(1, 14), C:\Svc\App.exe. A missing closing
        /// quote drops just the leading quote, and unquoted values come back unchanged, arguments
        /// included.
        /// </summary>
        private string TruncValue(string value)
        {
            if (value.StartsWith("\""))
            {
                int n = value.IndexOf('"', 1);
                if (n == -1) return value.Substring(1);
                else return value.Substring(1, n - 1);
            }
            else return value;
        }
    }

}
