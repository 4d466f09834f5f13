using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
	/// <summary>
	/// Performance data column specification
	/// </summary>
	[DataContract]
	public class PerformanceDataColumn
	{
		/// <summary>
		/// Counter name.
		/// </summary>
		[DataMember(Name = "name")]
		public String Name { get; set; }

		/// <summary>
		/// Index in header
		/// </summary>
		[DataMember(Name = "dataIndex")]
		public Int32 DataIndex { get; set; }

		/// <summary>
		/// Counter context.
		/// </summary>
		[DataMember(Name = "context")]
		public String Context { get; set; }

		/// <summary>
		/// Set for host context.
		/// </summary>
		[DataMember( Name = "hostName" )]
		public String HostName { get; set; }

        /// <summary>
        /// Values range.
        /// </summary>
        [DataMember( Name = "valuesRange" )]
        public PerformanceValuesRange ValuesRange { get; set; }
    }
}
