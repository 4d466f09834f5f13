/*
 * Starts the performance data service. Main picks a Windows-service runner when the --as-service
 * argument is present, otherwise a plain runner, and passes DoPlatformConfiguration to it as the
 * configuration callback. That callback sets the build version, starts file logging, registers the
 * certificate parameters and a user store, and binds the performance-data plugin and the interface
 * provider. Any exception thrown while creating the runner or during Run is written to standard
 * error, and the process returns exit code 1.
 */
using LanroLia.Common.Authentication.Identity;
using LanroLia.Common.Authentication.Identity.Stores;
using LanroLia.Common.Configuration;
using LanroLia.Common.Log;
using LanroLia.Common.Security;
using LanroLia.Core;
using LanroLia.Core.WindowsService;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService;
using LanroLia.Platform.Plugin.PerformanceDataProvider;
using System;
using System.Linq;
using System.IO;

namespace LanroLia.PerformanceDataService
{
    public class Program
    {
        private const string AppName = "PerformanceDataService";
        private const string LogFileName = @"perf_data_service.log";
        private const string LogFolder = @"LanroLia\PerformanceDataService";
        private const string RunAsServiceParameter = "--as-service";

        public static int Main(string[] args)
        {
            try
            {
                // The flag must match a whole argument exactly, including case, but it may appear
                // at any position. The full args array, flag included, is still passed to Run.
                var runner = args.Contains(RunAsServiceParameter)
                    ? (IPlatformRunner) new WinServicePlatformRunner()
                    : new PlatformRunner();

                return runner.Run(AppName, args, DoPlatformConfiguration);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Failed to start {AppName}. Error ('{e.Message}')");
                // A nonzero exit code marks the startup failure for whatever launched the process.
                // Only the exception message is printed, without the stack trace.
                return 1;
            }
        }

        private static void DoPlatformConfiguration(IPlatformConfiguration cfg)
        {
            cfg.BuildVersion = ProductBuildInfo.AssemblyVersion;

            // Logging is set up before the service registrations and component bindings that
            // follow.
            InitializeLog();

            // The factory ignores the configuration instance it receives and builds a new
            // parameter object each time it is called.
            cfg.RegisterService(cfgInst =>
            {
                return new SSLCertificateParameters
                {
                    CommonName = "MiveRel Performance Data Service Local CA",
                    StateOrProvinceName = "Massachusetts",
                    CountryName = "US",
                    EmailAddress = "noreply@perfdata.example",
                    OrganizationName = "MiveRel Software Inc",
                    OrganizationalUnitName = "MiveRel Software Inc"
                };
            });

            cfg.PlatformComponents
                .Bind<PerformanceDataProviderPlugin>();

            cfg.PlatformComponents
                .Bind<InterfaceProvider>();

            // The cast makes the lambda's return type IPlatformUserStore, so the store is
            // registered under that interface rather than under its concrete type.
            cfg.RegisterService((IPlatformConfiguration cfgInst) => new UserRuntimeStore() as IPlatformUserStore);
        }

        private static void InitializeLog()
        {
            PlatformLogManager.Initialize(GetLogFolder(), LogFileName);
        }

        private static void ConfigureSensitiveDataLogging(params string[] targetNames)
        {
            if (targetNames == null || targetNames.Length == 0)
                return;
        }

        private static string GetLogFolder()
        {
            // For example, if CommonApplicationData is C:\ProgramData, this returns
            // C:\ProgramData\LanroLia\PerformanceDataService.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LogFolder);
        }
    }
}
