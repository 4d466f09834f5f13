using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
	/// <summary>
	/// Performance data.
	/// </summary>
	[DataContract]
	public class PerformanceRecord
	{
		/// <summary>
		/// UTC timestamp for values.
		/// </summary>
		[DataMember(Name = "timestampUtc")]
		public Int64 TimestampUtc { get; set; }

		/// <summary>
		/// Counters values
		/// </summary>
		[DataMember(Name = "data")]
		public List<Double?> Data { get; set; }
	}
}
