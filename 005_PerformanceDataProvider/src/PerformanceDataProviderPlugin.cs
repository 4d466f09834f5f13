/*
 * Plugin entry point that wires up performance data access and serves platform commands.
 * OnInitialize sets up logging and AutoMapper and initialises the shared HostManager. It then
 * builds a performance client and an Aerospike-backed metric store from the application config and
 * registers one host, "local", with a HostResourceMonitor over that store. Command handlers look
 * hosts up in that same HostManager instance. They catch every exception, log it, and return it as
 * a failed DtoOperationResult rather than letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using NLog;
using LanroLia.Common;
using LanroLia.Common.Command;
using LanroLia.Common.ComponentModel;
using LanroLia.Common.ComponentModel.Plugin;
using LanroLia.Common.ComponentModel.Plugin.Attributes;
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Common.DTO;
using LanroLia.Common.Log;
using LanroLia.Performance.Client;
using LanroLia.Performance.Client.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.HostManagement;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Mappers;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.Utils;
using LanroLia.Utils.Extensions;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider
{
    public class PerformanceDataProviderPlugin : PlatformPlugin
    {
        public const string PluginUid = "2970597E-A597-4FAB-B3DA-F9105B658CBF";
        public const string PluginName = "PerformanceDataProviderPlugin";
        public const string PluginDescription = "Performance Data Provider plugin";

        /// <summary>
        /// The logger category is the namespace name PerformanceDataProvider, not the plugin's
        /// display name.
        /// </summary>
        private const string PluginLogger = nameof(PerformanceDataProvider);

        private readonly ComponentsModelMapper _mapper = new ComponentsModelMapper();

        public PerformanceDataProviderPlugin():base(new ComponentInfo(PluginUid, PluginName, PluginDescription, null, false))
        {
        }

        protected override bool OnInitialize(IPlatform platform)
        {
            // Any failure during setup is caught and reported by returning false, not by throwing.
            try
            {
                Logger = PlatformLogManager.GetDefaultLogger(PluginLogger);
                Logger.Info("Plugin initialization started");

                // The mapper must be bound before any handler maps DTOs.
                _mapper.BindAutoMappers(new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new AutoMapperProfile());
                }));

                // HostManager is initialised before a host is added to it.
                HostManager.Instance.Initialize(platform);

                var appConfig = platform.Parameters.AppConfig;
                // Client settings come from the PerformanceDataProviderPlugin:PerformanceStore
                // config section. The store reads table definitions from the same app config.
                var perfClient = new PerformanceClient(appConfig.GetObject<DtoPerformanceClientSettings>("PerformanceDataProviderPlugin:PerformanceStore"));
                var monitor = new HostResourceMonitor(new AerospikeMetricStore(perfClient, appConfig));

                // The host id "local" is the id that QueryHostResourceMonitor callers must pass to
                // reach this monitor.
                var host = new HostManagement.Host("local", monitor);

                HostManager.Instance.AddHost(host);

                Logger.Info("Plugin initialization finished");
                return true;
            }
            catch (Exception e)
            {
                // Logger may still be null if the exception came from obtaining it, hence the
                // null-conditional call.
                Logger?.LogError(e, "Plugin initialization failed.");
            }

            return false;
        }

        public override IEnumerable<string> GetSupportedCommandNames()
        {
            // Returns an empty sequence here, even though handlers are declared through
            // PluginCommandHandler attributes.
            return Enumerable.Empty<string>();
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [PluginCommandHandler("Test")]
        public DtoOperationResult Test(ICommandExecutionContext context)
        {
            try
            {
                // Completes with a null string payload.
                return DtoOperationResult.Complete<string>(null);
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                return DtoOperationResult.Failed(e);
            }
        }

        [PluginCommandHandler(PdpCommandNames.RegisterHost)]
        public DtoOperationResult RegisterHost(DtoRegisterHostSettings registerHostSettings,
            ICommandExecutionContext context)
        {
            try
            {
                // Every call fails: the NotSupportedException is caught below, logged and returned
                // as a failed result.
                throw new NotSupportedException("Host registration is not supported.");
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                return DtoOperationResult.Failed(e);
            }
        }

        [PluginCommandHandler(PdpCommandNames.QueryHostResourceMonitor)]
        public DtoOperationResult QueryHostResourceMonitor(string hostId, string resourceGroup, 
                                                           DtoPerformanceDataQuery query,
                                                           ICommandExecutionContext context)
        {
            try
            {
                Logger.Debug($"Query the resource monitor [" +
                             $"HostId:'{hostId}', " +
                             $"Group:'{resourceGroup}', " +
                             $"Resource:'{query?.ResourceName ?? "Undefined"}'" +
                             $"]");

                // The host lookup and the query both sit inside the try, so any exception from
                // either comes back as a failed result with the host id in the log title.
                var host = HostManager.Instance.GetHost(hostId);
                var data = host.QueryResourceMonitor(resourceGroup, query);
                return DtoOperationResult.Complete(data);
            }
            catch (Exception e)
            {
                Logger.LogError(e, title: $"Failed to query the resource monitor for the host [Id:'{hostId}'].");
                return DtoOperationResult.Failed(e);
            }
        }
    }
}
