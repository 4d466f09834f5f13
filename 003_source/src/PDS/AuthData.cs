using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
	/// <summary>
	/// Authentication request data.
	/// </summary>
	[DataContract]
	public class AuthData
	{
		/// <summary>
		/// Authentication token.
		/// </summary>
		[DataMember(Name = "token")]
		public String Token { get; set; }
	}
}
