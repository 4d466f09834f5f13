using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices
{
    /// <summary>
    /// Settings, power state and logs of the service host.
    /// </summary>
    public interface IServiceHostService
    {
        /// <summary>
        /// The current log level.
        /// </summary>
        LogSettings GetLogSettings();

        /// <summary>
        /// Sets the log level; false when the level is not valid.
        /// </summary>
        bool SetLogSettings(LogSettings logSettings);

        /// <summary>
        /// Starts zipping the selected logs; the task's result holds the URL of the zip.
        /// </summary>
        AsyncResult CollectLogs(CollectLogsSettings collectLogsSettings);

        /// <summary>
        /// Settings of this service host.
        /// </summary>
        ServiceHostSettings GetServiceHostSettings();

        /// <summary>
        /// Runs the power action; false for an unknown one.
        /// </summary>
        bool ChangePowerState(PowerStateSettings powerState);
    }
}
