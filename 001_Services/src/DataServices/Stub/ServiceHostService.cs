/*
 * Implements host administration over the platform log service and the appliance management
 * service: log settings, log zipping, host settings and power actions. Log collection gathers the
 * sources first and throws if none apply. It then queues a command that zips them into wwwroot
 * beside the assembly. That command turns the returned location into an absolute URL built from
 * the request scheme, the host's current IP and the API port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using LanroLia.Common;
using LanroLia.Common.Command;
using LanroLia.Common.DTO.Appliance;
using LanroLia.Common.InterfaceProvider.Rest;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Common.InterfaceProvider.Rest.Components;
using LanroLia.Common.Log;
using LanroLia.Common.Services;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Stub
{
    internal sealed class ServiceHostService : DataServiceBase, IServiceHostService
    {
        private readonly ILogService _logService;
        private readonly IPlatformApplianceManagementService _managementService;
        private readonly PerformanceDataProviderComponent _adapter;
        /// <summary>
        /// Read from the adapter on each use rather than stored.
        /// </summary>
        private LanroLia.Common.Data.Model.Mapper.IModelsMapper Mapper => _adapter.ModelsMapper;

        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public ServiceHostService(IPlatform platform, IServiceProvider webServices, PerformanceDataProviderComponent adapter)
        {
            _adapter = adapter;
            _logService = platform.Services.GetService<ILogService>();
            _managementService = platform.Services.GetService<IPlatformApplianceManagementService>();
        }

        /// <inheritdoc />
        public LogSettings GetLogSettings()
        {
            // Only the log level is copied from the platform settings into the returned model.
            return new LogSettings() {LogLevel = _logService.GetLogSettings().LogLevel};
        }

        /// <inheritdoc />
        public bool SetLogSettings(LogSettings logSettings)
        {
            // Mapping runs outside the try block, so a mapping failure propagates to the caller
            // instead of becoming false.
            DtoLogSettings dto = Mapper.Map<DtoLogSettings>(logSettings);
            try
            {
                _logService.SetLogSettings(dto);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SetLogSettings failed.");
                
                return false;
            }

        }

        /// <inheritdoc />
        public AsyncResult CollectLogs(CollectLogsSettings collectLogsSettings)
        {
            // CodeBase is a file URI, so its LocalPath is taken before the directory name is
            // combined with wwwroot.
            DtoSaveZipLogsSettings dto = new DtoSaveZipLogsSettings()
            {
                SourceFiles = new List<string>(),
                SourceDirectories = new List<string>(),
                // As we don't have a persistent volume we should write the log to the wwwroot folder.
                DestinationZipLogsPath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "wwwroot")
            };

            if (collectLogsSettings.IncludeWebServerLogs)
            {
                dto.SourceDirectories.Add(PlatformLogManager.GetOutputDirectory());
            }

            // Hardware logs are the top-level syslog files in /var/log, and they are added only on
            // Linux.
            if (collectLogsSettings.IncludeHardwareLogs && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                dto.SourceFiles.AddRange(Directory.GetFiles("/var/log", "syslog*", SearchOption.TopDirectoryOnly));
            }

            // For example, asking only for hardware logs on Windows leaves both lists empty and
            // ends here. The controller reports that exception as 500.
            if (dto.SourceFiles.Count == 0 && dto.SourceDirectories.Count == 0)
            {
                throw new InvalidOperationException("No log files selected or all selected files are not supported by the runtime platform.");
            }


            // Create async task
            return CommandExecutor.ExecuteCommandWithContextAsync<DtoSaveZipLogs>
                (
                    context => // We use the Func<> overloaded version so that the return value is serialized to a Task status result (to output and task repository)
                    {
                        // The body runs later inside the command, so the host's IP is read when
                        // the command executes, not when it is queued.
                        var result = _logService.ZipAndSaveLogs(dto, context);

                        // The location from the log service becomes the path of the new URI. For
                        // example, HTTPS with port 8443 gives an https URL on the current IP at
                        // port 8443 ending in that path.
                        result.LogsURL = new UriBuilder(collectLogsSettings.IsHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, 
                                                        _managementService.CurrentNetworkSettings.IpAddress, 
                                                        collectLogsSettings.ApiPort, 
                                                        result.LogsURL).Uri.AbsoluteUri;
                        return result;
                    },
                    "CollectLogs"
                );
        }

        /// <see cref="IServiceHostService.GetServiceHostSettings"/>
        public ServiceHostSettings GetServiceHostSettings()
        {
            var serviceHost = _managementService.GetServiceHostSettings();
            return Mapper.Map<ServiceHostSettings>(serviceHost);
        }
        
        /// <see cref="IServiceHostService.ChangePowerState"/>
        public bool ChangePowerState(PowerStateSettings powerState)
        {
            // Only the three known actions reach the management service; any other value returns
            // false, which the controller turns into 400.
            switch (powerState.PowerAction)
            {
                case PowerStateSettings.PowerActionEnum.ShutdownEnum:
                    _managementService.ShutdownHost();
                    break;
                case PowerStateSettings.PowerActionEnum.RestartEnum:
                    _managementService.RebootHost();
                    break;
                case PowerStateSettings.PowerActionEnum.RestartServiceEnum:
                    _managementService.RestartService();
                    break;
                default:
                    return false;
            }

            // True means the management call returned without throwing, not that the host finished
            // the action.
            return true;
        }
    }
}
