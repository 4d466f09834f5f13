// Stand-in for the LanroLia platform framework: settings read from this machine; the power actions only log what was asked.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using LanroLia.Common.DTO.Appliance;
using LanroLia.Common.Log;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Common.Services
{
    internal sealed class PlatformApplianceManagementService : IPlatformApplianceManagementService
    {
        private readonly IServiceProvider _services;
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public PlatformApplianceManagementService(IServiceProvider services)
        {
            _services = services;
        }

        /// <summary>
        /// The web host's address (WebHost:Ip) when set, else this machine's first IPv4 address that is up.
        /// </summary>
        public DtoNetworkSettings CurrentNetworkSettings => new DtoNetworkSettings
        {
            IpAddress = _services.GetService<IPlatform>()?.Parameters.AppConfig?["WebHost:Ip"]
                        ?? NetworkInterface.GetAllNetworkInterfaces()
                            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                            .Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString()
                        ?? "127.0.0.1"
        };

        /// <inheritdoc />
        public DtoServiceHostSettings GetServiceHostSettings()
        {
            return new DtoServiceHostSettings
            {
                HostName = Environment.MachineName,
                IpAddress = CurrentNetworkSettings.IpAddress,
                OsDescription = RuntimeInformation.OSDescription
            };
        }

        public void ShutdownHost() => LogPowerAction("shutdown of the host");

        public void RebootHost() => LogPowerAction("reboot of the host");

        public void RestartService() => LogPowerAction("restart of the service");

        private void LogPowerAction(string action)
        {
            _logger.Info($"Power action asked: {action}. This stand-in powers nothing off.");
        }
    }
}
