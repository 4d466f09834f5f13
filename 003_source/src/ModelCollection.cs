using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Represents OData collection.
    /// </summary>
    /// <typeparam name="TModel">Returned model.</typeparam>
    public class ModelCollection<TModel> : ModelBase
        where TModel : ModelBase
    {
        /// <summary>
        /// Array of a requested model.
        /// </summary>
        [DataMember(Name = "members")]
        public virtual List<TModel> Members
        {
            // Virtual so derived collections can override it; null unless assigned, since nothing
            // creates an empty list.
            get;
            set;
        }
    }
}
