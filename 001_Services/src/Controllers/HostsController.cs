using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanroLia.Common.Data.Model;
using LanroLia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using System.ComponentModel.DataAnnotations;
using LanroLia.Common;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    /// <summary>
    /// Service comes from the base class, which is given a new ServiceRoot for each controller
    /// instance.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/v1/hosts")]
    public class HostsController : ModelController<IHostService>
    {
        /// <summary>
        /// Initializes the controller instance
        /// </summary>
        public HostsController(IPlatform platform, IDataServiceRepository repository) : base(platform, repository, new ServiceRoot())
        {
        }


        #region Api Methods

        /// <summary>
        /// Register a new appliance host 
        /// </summary>
        /// <param name="registerHostSpec">Specifies the new host to register</param>
        [HttpPost()]
        [Authorize]
        [ProducesResponseType(typeof(AsyncResult), 200)]
        public virtual IActionResult RegisterHost([FromBody] RegisterHostSpec registerHostSpec)
        {
            // The service result is returned unchanged as the 200 body.
            return Ok(Service.RegisterHost(registerHostSpec));
        }


        /// <summary>
        /// Query resource data for host
        /// </summary>
        /// <param name="hostId">Host identifier</param>
        /// <param name="resourceGroup">Selected measurement subject group type, like Power or Thermal</param>
        /// <param name="perfDataQuerySpec">Parameters for query</param>
        [HttpPost("{hostId}/resourceMonitor/{resourceGroup}/query")]
        [ProducesResponseType(typeof(HostPerformance), 200)]
        public virtual IActionResult QueryResourceMonitorData([FromRoute][Required]string hostId, [FromRoute][Required]string resourceGroup, [FromBody][Required]PerformanceDataQuerySpec perfDataQuerySpec)
        {
            // The route values are passed to the service unchanged and the body is required, so a
            // missing body fails validation.
            HostPerformance perfData = Service.QueryResourceMonitor(hostId, resourceGroup, perfDataQuerySpec);

            // There is no null check here, so an empty result still goes back through Ok.
            return this.Ok(perfData);
        }

        #endregion


    }
}
