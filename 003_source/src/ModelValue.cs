using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// OData model with value field.
    /// </summary>
    public class ModelValue<T> : ModelBase
    {
        /// <summary>
        /// Entity value.
        /// </summary>
        [DataMember(Name = "value")]
        public T Value { get; set; }
    }
}
