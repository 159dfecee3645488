using System.Configuration;
using System.Reflection;

using MEKM3;

namespace MEKMService
{
    public class ServiceSettings
    {
        public static string ConfigName = "";
        public static ServiceSettings Settings;

        public readonly string ErrorDir;
        public readonly int MaxErrorCount;
        public readonly int StartDelay;

        private ServiceSettings(KeyValueConfigurationCollection appSettings)
        {
            ErrorDir = appSettings["ErrorDir"]?.Value ?? Branding.GetCommonApplicationFolder() + "\\Errors\\";
            MaxErrorCount = appSettings["MaxErrorCount"] == null ? 50 : int.Parse(appSettings["MaxErrorCount"].Value);
            StartDelay = appSettings["StartDelay"] == null ? 0 : int.Parse(appSettings["StartDelay"].Value);
        }

        public static void ResetSettings()
        {
            Settings = new ServiceSettings(ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings);
        }
    }
}
