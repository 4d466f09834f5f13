using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Performance values range.
    /// </summary>
    [DataContract]
    public class PerformanceValuesRange
    {
		/// <summary>
		/// Maximum value.
		/// </summary>
		[DataMember(Name="maxValue")]
		public Double MaxValue { get; set; }

		/// <summary>
		/// Minimum value.
		/// </summary>
		[DataMember(Name="minValue")]
		public Double MinValue { get; set; }
	}
}
