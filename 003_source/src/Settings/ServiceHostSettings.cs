using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Settings of the service host.
    /// </summary>
    [DataContract]
    public class ServiceHostSettings
    {
        /// <summary>
        /// Host name.
        /// </summary>
        [DataMember(Name = "hostName")]
        public String HostName { get; set; }

        /// <summary>
        /// IP address at which the service answers.
        /// </summary>
        [DataMember(Name = "ipAddress")]
        public String IpAddress { get; set; }

        /// <summary>
        /// Operating system.
        /// </summary>
        [DataMember(Name = "osDescription")]
        public String OsDescription { get; set; }
    }
}
