// Stand-in for the LanroLia platform framework: registration of the platform's own services.
using LanroLia.Common.Security;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Common.Services
{
    public static class PlatformServices
    {
        /// <summary>
        /// Adds the sign-in, security, log and appliance services as singletons.
        /// </summary>
        public static void Register(IServiceCollection services)
        {
            services.AddSingleton<IAuthorizationService>(sp => new AuthorizationService(sp));
            services.AddSingleton<ISecurityProvider, SecurityProvider>();
            services.AddSingleton<ILogService, LogService>();
            services.AddSingleton<IPlatformApplianceManagementService>(sp => new PlatformApplianceManagementService(sp));
        }
    }
}
