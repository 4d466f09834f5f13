// Stand-in for the LanroLia platform framework: data services of the REST host and their registration in DI.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// A service that controllers get from the repository.
    /// </summary>
    public interface IDataService
    {
    }

    public abstract class DataServiceBase : IDataService
    {
    }

    /// <summary>
    /// Data service of a model type; here served on this node.
    /// </summary>
    public abstract class DistributedDataService<TModel> : DataServiceBase
    {
        protected DistributedDataService(IPlatform platform)
        {
            Platform = platform;
        }

        protected IPlatform Platform { get; }
    }

    public interface IDataServiceRepository
    {
        /// <summary>
        /// The registered data service; null when none is registered.
        /// </summary>
        T GetService<T>();
    }

    internal sealed class DataServiceRepository : IDataServiceRepository
    {
        private readonly IServiceProvider _services;

        public DataServiceRepository(IServiceProvider services)
        {
            _services = services;
        }

        public T GetService<T>()
        {
            return _services.GetService<T>();
        }
    }
}

namespace LanroLia.Common.InterfaceProvider.Rest.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers a data service, made for each request.
        /// </summary>
        public static IServiceCollection RegisterDataService<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
        {
            return services.AddScoped<TService, TImplementation>();
        }

        /// <summary>
        /// Registers a component: one instance for the web host.
        /// </summary>
        public static IServiceCollection RegisterComponent<TComponent>(this IServiceCollection services)
            where TComponent : class
        {
            return services.AddSingleton<TComponent>();
        }
    }
}
