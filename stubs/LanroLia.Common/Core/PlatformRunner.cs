// Stand-in for the LanroLia platform framework: runs the platform in a console until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using LanroLia.Common.Configuration;
using LanroLia.Common.Log;
using Microsoft.Extensions.Configuration;

namespace LanroLia.Core
{
    public interface IPlatformRunner
    {
        /// <summary>
        /// Configures, starts and runs the platform until it is asked to stop; answers the exit code.
        /// </summary>
        int Run(string appName, string[] args, Action<IPlatformConfiguration> configure);
    }

    public class PlatformRunner : IPlatformRunner
    {
        public int Run(string appName, string[] args, Action<IPlatformConfiguration> configure)
        {
            var cfg = new PlatformConfiguration();
            configure(cfg);

            var appConfig = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .Build();
            var platform = new RuntimePlatform(appConfig, cfg.Services);
            var logger = PlatformLogManager.GetDefaultLogger(appName);

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                platform.Start(cfg.PlatformComponents.Types);
                logger.Info($"{appName} {cfg.BuildVersion} started.");
                Report($"{appName} {cfg.BuildVersion} started. Press Ctrl+C to stop.");

                stop.Wait();

                logger.Info($"{appName} is stopping.");
                platform.Stop();
                Report($"{appName} stopped.");
            }

            return 0;
        }

        /// <summary>
        /// Tells the user what the platform does.
        /// </summary>
        protected virtual void Report(string message)
        {
            Console.WriteLine(message);
        }
    }
}
