// Stand-in for the LanroLia platform framework: the REST service root model.
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Common.InterfaceProvider.Rest.Model
{
    /// <summary>
    /// Root object of a REST service.
    /// </summary>
    [DataContract]
    public abstract class ModelServiceRoot : ModelObject
    {
        /// <summary>
        /// Version of the REST protocol.
        /// </summary>
        [DataMember(Name = "protocolVersion")]
        public string ProtocolVersion { get; set; }
    }
}
