// Stand-in for the LanroLia platform framework: startup of the REST web host (services, MVC, Swagger, CORS, sign-in, static files).
using System;
using System.IO;
using LanroLia.Common.Authentication;
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.InterfaceProvider.Rest.Configuration;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Common.Log;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace LanroLia.Common.InterfaceProvider.Rest
{
    /// <summary>
    /// Startup class of the web host; the provider overrides the hooks.
    /// </summary>
    public abstract class WebServiceStarter
    {
        protected IPlatform _platform;
        protected InterfaceProviderRestSettings _settings;
        protected readonly NLog.ILogger _logger;

        protected WebServiceStarter(IConfiguration configuration)
        {
            _logger = PlatformLogManager.GetDefaultLogger(GetType().FullName);
        }

        protected abstract void ConfigureDataServices(IServiceCollection services);

        protected abstract void ConfigureComponents(IServiceCollection services);

        protected abstract void ConfigureModelMappers(ComponentsModelMapper mapper, IServiceCollection services);

        protected abstract WebConfiguration GetWebConfiguration();

        protected virtual void AddMvcService(IServiceCollection services)
        {
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson();
        }

        protected abstract void SwaggerDefineDoc(SwaggerGenOptions options);

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton(_platform);
            services.AddScoped<IDataServiceRepository, DataServiceRepository>();

            var mapper = new ComponentsModelMapper();
            ConfigureModelMappers(mapper, services);
            services.AddSingleton(mapper);
            services.AddSingleton<IModelsMapper>(mapper);

            ConfigureComponents(services);
            ConfigureDataServices(services);

            if (_settings.ConfigureCors)
            {
                services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
            }

            if (_settings.ConfigureIdentity)
            {
                services.AddPlatformAuthentication(_platform);
            }

            if (_settings.RedirectToHTTPS)
            {
                services.AddHttpsRedirection(o => o.HttpsPort = _settings.API_SSL_port);
            }

            AddMvcService(services);
            services.AddSwaggerGen(options =>
            {
                SwaggerDefineDoc(options);
                var xmlDoc = Path.Combine(_settings.LocalPath, _settings.Swagger.ApiFileName ?? string.Empty);
                if (File.Exists(xmlDoc))
                {
                    options.IncludeXmlComments(xmlDoc);
                }
            });
        }

        public void Configure(IApplicationBuilder app)
        {
            if (_settings.UseRequestLogging)
            {
                app.Use(async (context, next) =>
                {
                    await next();
                    _logger.Info($"{context.Request.Method} {context.Request.Scheme}://{context.Request.Host}{context.Request.Path} -> {context.Response.StatusCode}");
                });
            }

            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception ex) when (!context.Response.HasStarted)
                {
                    _logger.Error(ex, $"{context.Request.Method} {context.Request.Path} failed.");
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    context.Response.ContentType = "application/json";
                    var error = new ErrorModel { Code = context.Response.StatusCode, Message = ex.Message };
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(error, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }));
                }
            });

            if (_settings.RedirectToHTTPS)
            {
                app.UseHttpsRedirection();
            }

            var wwwroot = Path.Combine(_settings.LocalPath, "wwwroot");
            Directory.CreateDirectory(wwwroot);
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(wwwroot) });

            if (_settings.ConfigureCors)
            {
                app.UseCors();
            }

            if (_settings.ConfigureIdentity)
            {
                app.UsePlatformAuthentication();
            }

            app.UseSwagger();
            app.UseSwaggerUI(o => o.SwaggerEndpoint(_settings.Swagger.EndPointPath, _settings.Swagger.EndpointDescription));
            app.UseMvc();
        }
    }
}
