// Stand-in for the LanroLia platform framework: base types of the REST models.
using System.Runtime.Serialization;

namespace LanroLia.Common.Data.Model
{
    /// <summary>
    /// Base class of the REST models; members are serialized by their <see cref="DataMemberAttribute"/> names.
    /// </summary>
    [DataContract]
    public abstract class ModelBase
    {
    }

    /// <summary>
    /// REST model that has an identifier and a name.
    /// </summary>
    [DataContract]
    public abstract class ModelObject : ModelBase
    {
        /// <summary>
        /// Object identifier.
        /// </summary>
        [DataMember(Name = "id")]
        public virtual string Id { get; set; }

        /// <summary>
        /// Object name.
        /// </summary>
        [DataMember(Name = "name")]
        public virtual string Name { get; set; }
    }
}
