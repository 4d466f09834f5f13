using System;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Common.InterfaceProvider.Rest;
using LanroLia.Common.InterfaceProvider.Rest.Components;
using LanroLia.Common.InterfaceProvider.Rest.Configuration;
using LanroLia.Common.InterfaceProvider.Rest.Extensions;
using LanroLia.Common.Log.Extensions;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Common;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Distributed;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Stub;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Mappers;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService
{
    /// <summary>
    /// ASP.NET Core startup class of the provider; it registers data services, components, mappers
    /// and MVC.
    /// </summary>
    internal class WebServiceConfigurator : WebServiceStarter
    {
        public WebServiceConfigurator(IConfiguration configuration)
            : base(configuration)
        {
            // initialize local platform and setting fields for sharing down level
            _platform = SharedDataProvider.Instance.Platform;
            // These are null unless InterfaceProvider.LoadSettings ran before the host built this
            // class; AddMvcService and SwaggerDefineDoc would then fail on _settings.
            _settings = SharedDataProvider.Instance.Settings;
        }

        /// <summary>
        /// Configures the data services.
        /// Data services are classes that are distributed by local network and provides there method to client.
        /// Services classes may receive platform reference in constructor to be able to invoke platform method,
        /// platform reference will be injected automatically.
        /// Unlike to this, a Components could not be distributed and works with client app on a same node.
        /// </summary>
        protected override void ConfigureDataServices( IServiceCollection services )
        {
            _logger?.WithContext().Info( "Configure data services" );

            // Registered by interface; controllers such as TasksController resolve the service
            // through the interface named in ModelController.
            services.RegisterDataService<IAuthenticationService,AuthenticationService>();
            services.RegisterDataService<IServiceHostService,  ServiceHostService>();
            services.RegisterDataService<ITaskService,         TaskService>();
            services.RegisterDataService<IHostService,         HostService>();
        }

        /// <summary>
        /// Configures the components.
        /// Components are GLOBAL instances than can be accessed from any part of WebHost application, including Web controllers,
        /// Components are singletons and can get platform reference in constructor.
        /// </summary>
        protected override void ConfigureComponents(IServiceCollection services)
        {
            services.RegisterComponent<PlatformComponentAdapter>();
            // Data services take this component in their constructors, so it must stay registered
            // while they do.
            services.RegisterComponent<PerformanceDataProviderComponent>();
        }

        /// <summary>
        /// Configures the mappers.
        /// </summary>
        protected override void ConfigureModelMappers( ComponentsModelMapper mapper, IServiceCollection services )
        {
            mapper.BindAllModelMappers()
                  .BindAutoMappers( new MapperConfiguration( cfg =>
                  {
                      cfg.AddProfile( new AutoMapperProfile() );
                  } ) );
        }

        /// <summary>
        /// Gets the web configuration.
        /// </summary>
        protected override WebConfiguration GetWebConfiguration()
        {
            return null;
        }

        protected override void AddMvcService(IServiceCollection services)
        {
            // ReSharper disable once RedundantArgumentDefaultValue
            services.AddMvc(options =>
            {
                // The port RequireHttpsAttribute redirects to, e.g. a GET on port 9500 goes to
                // HTTPS on 9543.
                options.SslPort = _settings.API_SSL_port;

                //Make sure that HTTPS is required for all endpoints
                if (_settings.RedirectToHTTPS)
                {
                    // A GET over HTTP is redirected to HTTPS; other methods over HTTP get 403.
                    options.Filters.Add(new RequireHttpsAttribute());
                }

                // ASP.NET Core's UseMvc throws at startup unless endpoint routing is off.
                options.EnableEndpointRouting = false;

            }).AddNewtonsoftJson();
        }

        /// <summary>
        /// Defines the Swagger document.
        /// </summary>
        protected override void SwaggerDefineDoc(SwaggerGenOptions options)
        {
            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Title          = _settings.ProviderApiName,
                Version        = _settings.ProviderApiVerStr,
                Description    = _settings.ProviderApiDescription,
                TermsOfService = new Uri("None", UriKind.Relative),
                Contact        = _settings.Swagger.Contact
            });
        }
    }
}
