// Stand-in for the LanroLia platform framework: settings of the REST interface provider.
using Microsoft.OpenApi.Models;

namespace LanroLia.Common.InterfaceProvider.Rest.Configuration
{
    public class InterfaceProviderRestSettings
    {
        public InterfaceProviderRestSettings(OpenApiContact contact)
        {
            Swagger = new SwaggerSettings { Contact = contact };
        }

        /// <summary>HTTP port.</summary>
        public int API_port { get; set; }
        /// <summary>HTTPS port.</summary>
        public int API_SSL_port { get; set; }
        public string ProviderVerStr { get; set; }
        public string ProviderApiVerStr { get; set; }
        public string ProviderApiName { get; set; }
        public string ProviderApiDescription { get; set; }
        public string ProviderTermsOfService { get; set; }
        /// <summary>Folder of the provider's assembly: XML doc file and wwwroot.</summary>
        public string LocalPath { get; set; }
        public bool RedirectToHTTPS { get; set; }
        public bool ConfigureIdentity { get; set; }
        public bool ConfigureCors { get; set; }
        public bool UseRequestLogging { get; set; }
        public SwaggerSettings Swagger { get; set; }
    }

    public class SwaggerSettings
    {
        public OpenApiContact Contact { get; set; }
        /// <summary>XML doc file, in the local path.</summary>
        public string ApiFileName { get; set; }
        public string EndPointPath { get; set; }
        public string EndpointDescription { get; set; }
    }

    /// <summary>
    /// Web settings a starter may give; none are needed by the stand-in.
    /// </summary>
    public class WebConfiguration
    {
    }
}
