using LanroLia.Common.Data.Model;
using LanroLia.Common.InterfaceProvider.Rest.Model;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Service root body.
    /// </summary>
    [DataContract]
    public class ServiceRoot: ModelServiceRoot
    {
        /// <summary>
        /// Service root string id.
        /// </summary>
        public const string ServiceRootId = ServiceRoot.ODataIdRoot;

        /// <summary>
        /// OData service root name string id.
        /// </summary>
        public const string ODataIdRoot = "api/v1";

        /// <summary>
        /// OData service id.
        /// </summary>
        public override string Id { get { return ServiceRootId; } }

        /// <summary>
        /// Init service root object.
        /// </summary>
        public ServiceRoot( string rootName = null)
        {
            // A null name is accepted as is.
            this.Name = rootName;
            // Fixed protocol version, kept apart from the API version strings; Id is always
            // "api/v1", the controllers' route prefix.
            this.ProtocolVersion = "1.0.0";
        }
    }
}
