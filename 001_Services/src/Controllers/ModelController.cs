/*
 * Adds an item-type parameter to the generic ModelController base and requires that type to be a
 * ModelObject with a parameterless constructor. It also fixes the service root passed to the base
 * to a new ServiceRoot, so subclasses such as the tasks controller only supply the platform and
 * the repository.
 */
using LanroLia.Common;
using LanroLia.Common.Data.Model;
using LanroLia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    public abstract class ModelController<TItemType, TModelService> : ModelController<TModelService>
            where TItemType : ModelObject, new()
            where TModelService : IDataService

    {
        /// <summary>
        /// Initializes the controller instance
        /// </summary>
        public ModelController(IPlatform platform, IDataServiceRepository repository) : base(platform, repository, new ServiceRoot())
        {
        }
    }
}
