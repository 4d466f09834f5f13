using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
	/// <summary>
	/// Time range for performance counters.
	/// </summary>
	[DataContract]
	public class PerformanceTimeRange
	{
		/// <summary>
		/// Start UTC time.
		/// </summary>
		[DataMember(Name = "startTimeUtc")]
		public Int64 StartTimeUtc { get; set; }

		/// <summary>
		/// End UTC time.
		/// </summary>
		[DataMember(Name = "endTimeUtc")]
		public Int64 EndTimeUtc { get; set; }
	}
}
