// Stand-in for the LanroLia platform framework: the host's network settings and power actions.
using LanroLia.Common.DTO.Appliance;

namespace LanroLia.Common.Services
{
    public interface IPlatformApplianceManagementService
    {
        /// <summary>
        /// The address at which this machine serves the platform.
        /// </summary>
        DtoNetworkSettings CurrentNetworkSettings { get; }

        DtoServiceHostSettings GetServiceHostSettings();

        void ShutdownHost();

        void RebootHost();

        void RestartService();
    }
}
