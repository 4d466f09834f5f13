/*
 * Exposes host administration under api/v1/serviceHost: power control, host settings, log
 * collection and log-level settings, all behind authorization. Every action delegates to
 * IServiceHostService and maps the outcome through private helpers. A false result becomes 400
 * echoing the submitted body, a null result becomes 204, and caught exceptions become 404 or 500
 * with the exception message. Log collection alone adds data from the HTTP request before calling
 * the service, because the service builds the download link from it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanroLia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils;
using System;
using System.ComponentModel.DataAnnotations;
using LanroLia.Common.Data.Model.Platform;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    [Microsoft.AspNetCore.Mvc.Route("api/v1/serviceHost")]
    public class ServiceHostController : ApiController
    {
        private readonly IServiceHostService _service;

        public ServiceHostController(IDataServiceRepository repository)
        {
            // Construction fails at once when the repository has no IServiceHostService, instead
            // of failing at the first request.
            _service = repository.GetService<IServiceHostService>() ?? throw new InvalidOperationException("Requested service 'IServiceHostService' not found.");
        }

        /// <summary>
        /// Change the power state of the host or the service
        /// </summary>
        /// <param name="powerState">Settings</param>
        [HttpPut("setPowerState")]
        [Authorize]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        public IActionResult ChangeHostPowerState([FromBody]PowerStateSettings powerState)
        {
            try
            {
                // False means the requested power action is not one the service handles; the
                // submitted settings become the 400 body.
                bool result = _service.ChangePowerState(powerState);

                return OkOrBadRequest(result, powerState);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Get the service host settings.
        /// </summary>
        [HttpGet]
        [Authorize]
        [ProducesResponseType(typeof(ServiceHostSettings), 200)]
        [ProducesResponseType(typeof(string), 204)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        public IActionResult GetServiceHostSettings()
        {
            var result = _service.GetServiceHostSettings();

            // A null settings object from the service is reported as 204 No Content.
            return OkOrNoContent(result);
        }

        /// <summary>
        /// Create and download logs zip file.
        /// </summary>
        /// <param name="collectLogsSettings">Collect log criterias</param>
        [HttpPost("collectLogs")]
        [Authorize]
        [ProducesResponseType(typeof(AsyncResult), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        public IActionResult CollectLogs([FromBody]CollectLogsSettings collectLogsSettings)
        {
            try
            {
                // Scheme and port must be on the settings before the call, because the service's
                // queued command uses them to build the absolute download URL of the zip.
                collectLogsSettings.IsHttps = Request.IsHttps;
                collectLogsSettings.ApiPort = Request.GetApiPort();

                var result = _service.CollectLogs(collectLogsSettings);

                return Ok(result);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // FileNotFoundException maps to 404. The InvalidOperationException the service
                // throws when no log source applies is caught below and becomes 500.
                return StatusCode(404, ex.Message);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }

        // LOG SETTINGS

        /// <summary>
        /// Get the log settings.
        /// </summary>
        [HttpGet("logSettings")]
        [Authorize]
        [ProducesResponseType(typeof(LogSettings), 200)]
        [ProducesResponseType(typeof(string), 204)]
        public IActionResult GetLogSettings()
        {
            var result = _service.GetLogSettings();

            return OkOrNoContent(result);
        }

        /// <summary>
        /// Set the log settings
        /// </summary>
        /// <param name="logSettings">Settings</param>
        [HttpPut("logSettings")]
        [Authorize]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        public IActionResult SetLogSettings([FromBody]LogSettings logSettings)
        {
            // The service logs errors raised while applying the settings and returns false, which
            // becomes 400 with the submitted settings.
            bool result = _service.SetLogSettings(logSettings);

            return OkOrBadRequest(result, logSettings);
        }

        #region PRIVATE
        /// <summary>
        /// These helpers are private and marked NonAction so MVC never routes requests to them.
        /// This one returns 200 with the object, or 404 with the optional body.
        /// </summary>
        [NonAction]
        private IActionResult OkOrNotFound<T>(T obj, object notFoundObj = null) where T : class
        {
            if (obj != null)
            {
                return Ok(obj);
            }
            else
            {
                return NotFound(notFoundObj);
            }
        }

        [NonAction]
        private IActionResult OkOrNoContent<T>(T obj) where T : class
        {
            if (obj == null)
            {
                return NoContent();
            }
            else
            {
                return Ok(obj);
            }
        }

        /// <summary>
        /// Success returns an empty 200, so the power and log-settings endpoints send no body on
        /// success.
        /// </summary>
        [NonAction]
        private IActionResult OkOrBadRequest<T>(bool condition, T badRequestObj)
        {
            if (condition)
            {
                return Ok();
            }
            else
            {
                return BadRequest(badRequestObj);
            }
        }
        #endregion
    }
}
