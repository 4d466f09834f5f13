/*
 * Declares an empty controller at the api/v1 route that accepts the service repository but keeps
 * nothing from it and defines no actions.
 */
using Microsoft.AspNetCore.Mvc;
using LanroLia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    [Microsoft.AspNetCore.Mvc.Route("api/v1")]
    [Produces("application/json")]
    public class HomeController : ApiController
    {
        public HomeController(IDataServiceRepository serviceRepository)
        {
        }
    }
}
