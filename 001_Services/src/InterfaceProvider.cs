/*
 * REST interface provider for the performance data service. It registers under fixed identity
 * constants, builds its InterfaceProviderRestSettings from the constant defaults in the nested
 * Settings class, and gives the ASP.NET Core host the WebServiceConfigurator startup class.
 * LoadSettings also stores the platform and settings in SharedDataProvider, because ASP.NET Core
 * creates the startup class and it reads them from there in its constructor. Settings must
 * therefore be loaded before the web host builds it. GetCurrentIp lets the WebHost:Ip
 * configuration entry override the address chosen by the base class.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.OpenApi.Models;
using LanroLia.Common;
using LanroLia.Common.ComponentModel;
using LanroLia.Common.InterfaceProvider.Rest;
using LanroLia.Common.InterfaceProvider.Rest.Configuration;
using LanroLia.Common.Log;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Common;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService
{
    public class InterfaceProvider : InterfaceProviderRest
    {
        public const string ProviderUid = "FA83E76A-9D9E-4926-A5C7-988834269252";
        public const string ProviderType = "LanroLia.Platform.InterfaceProvider.PerformanceDataService";
        public const string ProviderName = "PerformanceDataServiceInterfaceProvider";
        public const string ProviderDescription = "REST provider for Performance Data Service";

        internal  class Settings
        {
            public  const  int      DefaultApiPort        = 9500;       // Default Insecure Port
            public  const  int      DefaultApiSslPort     = 9543;       // Default Secure Port
            public  const  string   ProviderPublicName    = "Performance Data Service REST";
            public  const  string   ProviderCompanyName   = "MiveRel";
            public  const  string   ProviderCompanyEmail  = ""; 
            /// <summary>
            /// A relative Uri whose text is the word None; it becomes the Swagger contact URL
            /// below.
            /// </summary>
            public  static Uri      ProviderCompanyUrl    = new Uri("None", uriKind: UriKind.Relative);
            public  const  string   ProviderVerStr        = "v0.1.1";

            internal class Api
            {
                public const string ProductName           = "Performance Data Service REST API";
                public const string VerStr                = "v0.1.1";
                public const string Description           = "REST endpoint for Performance Data Service";
                public const string TermsOfService        = "None";
            }
             
            internal class Swagger
            {
                public const string ApiFileName = "LanroLia.InterfaceProvider.Rest.xml";
                public const string EndPointPath = "/swagger/v1/swagger.json";
                /// <summary>
                /// Constant concatenation that gives "Performance Data Service REST API v0.1.1"
                /// with the values above.
                /// </summary>
                public const string EndpointDescription = Api.ProductName + " " + Api.VerStr;
                public static readonly OpenApiContact SupportContact = new OpenApiContact
                {
                    Name  = Settings.ProviderCompanyName,
                    Email = Settings.ProviderCompanyEmail,
                    Url   = Settings.ProviderCompanyUrl
                };
            }

            internal static string GetLocalPath()
            {
                return System.IO.Path.GetDirectoryName( new Uri( System.Reflection.Assembly.GetExecutingAssembly().CodeBase ).LocalPath );
            }
        }

        private const string WebHostIpConfigPath = "WebHost:Ip";

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceProvider" /> class.
        /// </summary>
        public InterfaceProvider()
            : base( new ComponentInfo(
                ProviderUid,
                ProviderType,
                ProviderName,
                ProviderDescription) )
        {
            // The logger is named after the runtime type, so a subclass logs under its own name.
            Logger = PlatformLogManager.GetDefaultLogger( GetType().FullName );
        }

        /// <summary>
        /// Configures the asp core.
        /// </summary>
        /// <param name="webHost">The web host.</param>
        /// <returns></returns>
        protected override IWebHostBuilder ConfigureAspCore(
            IWebHostBuilder                     webHost,
            InterfaceProviderRestSettings       settings )
        {
            // UseStartup makes ASP.NET Core construct WebServiceConfigurator and call its setup
            // methods itself, which is why that class takes its platform and settings from
            // SharedDataProvider.
            return webHost.UseStartup<WebServiceConfigurator>();
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="platform"></param>
        protected override InterfaceProviderRestSettings LoadSettings( IPlatform platform )
        {
            // The cast selects the constructor overload that takes an OpenApiContact. The contact
            // actually shown in Swagger is set through Swagger.Contact in the initializer.
            var settings= new InterfaceProviderRestSettings( (OpenApiContact)null )
            {
                API_port = Settings.DefaultApiPort,
                API_SSL_port = Settings.DefaultApiSslPort,
                ProviderVerStr          = Settings.Api.VerStr,
                ProviderApiVerStr       = Settings.Api.VerStr,
                ProviderApiName         = Settings.Api.ProductName,
                ProviderApiDescription  = Settings.Api.Description,
                ProviderTermsOfService  = Settings.Api.TermsOfService,
                LocalPath = Settings.GetLocalPath(),
                RedirectToHTTPS         = true,
                ConfigureIdentity       = true,
                ConfigureCors           = true,
                UseRequestLogging       = true,
                Swagger = new SwaggerSettings
                {
                    Contact             = Settings.Swagger.SupportContact,
                    ApiFileName         = Settings.Swagger.ApiFileName,
                    EndPointPath        = Settings.Swagger.EndPointPath,
                    EndpointDescription = Settings.Swagger.EndpointDescription
                },
            };

            // WebServiceConfigurator copies both values in its constructor, so they must be set
            // here before the web host creates it. A later LoadSettings call replaces them for any
            // startup object created afterwards.
            SharedDataProvider.Instance.Platform = platform;
            SharedDataProvider.Instance.Settings = settings;

            return settings;
        }

        protected override IPAddress GetCurrentIp()
        {
            if( !IPAddress.TryParse( _platform.Parameters.AppConfig[ WebHostIpConfigPath ], out IPAddress address ) )
            {
               return base.GetCurrentIp();
            }

            return address;
        }
    }
}
