using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Xunit;

namespace MEKMService.Tests
{
    public class ServiceTests
    {
        private static void Call(ServiceBase service, string method, params object[] args)
        {
            typeof(MobileEasykeyService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        [Fact]
        public void StartReportsTheRefusedLicenceInAnErrorFileAndStops()
        {
            Directory.CreateDirectory(MEKM3.Branding.GetCommonApplicationFolder());
            DateTime started = DateTime.Now.AddSeconds(-1);
            using (MobileEasykeyService service = new MobileEasykeyService())
            {
                Call(service, "OnStart", (object)new string[0]);
                string[] reports = Directory.GetFiles(ServiceSettings.Settings.ErrorDir, "*.txt")
                    .Where(f => File.GetLastWriteTime(f) >= started)
                    .Select(File.ReadAllText).ToArray();
                Assert.Contains(reports, r => r.Contains("BackgroundService_ErrorMessage") && r.Contains("No valid licence"));
                Call(service, "OnStop");
            }
        }

        [Fact]
        public void MainTakesAnEmptyConfigFile()
        {
            MethodInfo main = typeof(MobileEasykeyService).Assembly.EntryPoint;
            string configFile = Path.ChangeExtension(Path.GetFullPath(main.DeclaringType.Assembly.Location).ToLower(), "dat");
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            File.WriteAllText(configFile, "");
            try
            {
                main.Invoke(null, new object[] { new[] { "-none" } });
            }
            finally
            {
                File.Delete(configFile);
            }
        }
    }

    public class ServiceLoggerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(EventLogEntryType.Information, 0)]
        [InlineData(EventLogEntryType.Warning, 1)]
        [InlineData(EventLogEntryType.Error, 1)]
        public void OnlyErrorsAndWarningsWriteAFile(EventLogEntryType type, int files)
        {
            new ServiceLogger("svc", "1.0", dir, 50).WriteLn(type, "line");
            Assert.Equal(files, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void NegativeMaxErrorCountWritesNoFile()
        {
            new ServiceLogger("svc", "1.0", dir, -1).WriteEx(new Exception("boom"));
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void ConstructorDeletesTheOldestFilesAboveMaxErrorCount()
        {
            Directory.CreateDirectory(dir);
            for (int i = 1; i <= 5; i++) File.WriteAllText(dir + "2020-01-01-00-00-0" + i + ".txt", "");
            new ServiceLogger("svc", "1.0", dir, 3);
            Assert.Equal(new[] { "2020-01-01-00-00-03.txt", "2020-01-01-00-00-04.txt", "2020-01-01-00-00-05.txt" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void TwoErrorsInOneSecondKeepBothReports()
        {
            ServiceLogger logger = new ServiceLogger("svc", "1.0", dir, 50);
            logger.WriteEx(new Exception("first"));
            logger.WriteEx(new Exception("second"));
            string reports = string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText));
            Assert.Contains("first", reports);
            Assert.Contains("second", reports);
        }
    }
}
