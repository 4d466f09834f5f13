// Stand-in for the LanroLia platform framework: base controllers of the REST API.
using System;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Common.InterfaceProvider.Rest.Model;
using Microsoft.AspNetCore.Mvc;

namespace LanroLia.Common.InterfaceProvider.Rest.Controllers
{
    /// <summary>
    /// Base of the API controllers.
    /// </summary>
    public abstract class ApiController : Controller
    {
        /// <summary>
        /// The bearer token of the request, without its scheme.
        /// </summary>
        [NonAction]
        protected string GetJwtToken()
        {
            string header = Request.Headers["Authorization"];
            return header?.Replace("Bearer ", string.Empty).Trim();
        }

        /// <summary>
        /// 401 with the exception's message.
        /// </summary>
        [NonAction]
        protected IActionResult Unauthorized(Exception ex)
        {
            return StatusCode(401, new ErrorModel { Code = 401, Message = ex.Message });
        }
    }

    /// <summary>
    /// Controller served by one data service.
    /// </summary>
    public abstract class ModelController<TModelService> : ApiController
        where TModelService : IDataService
    {
        protected ModelController(IPlatform platform, IDataServiceRepository repository, ModelServiceRoot serviceRoot)
        {
            Platform = platform;
            ServiceRoot = serviceRoot;
            Service = repository.GetService<TModelService>();
        }

        protected IPlatform Platform { get; }

        protected ModelServiceRoot ServiceRoot { get; }

        protected TModelService Service { get; }

        /// <summary>
        /// 200 with the object, or 404 naming what was not found.
        /// </summary>
        [NonAction]
        protected IActionResult OkOrNotFound<T>(T obj, object notFoundObj = null) where T : class
        {
            return obj != null ? Ok(obj) : NotFound(new ErrorModel { Code = 404, Message = $"'{notFoundObj}' not found." });
        }
    }
}
