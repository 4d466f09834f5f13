using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Host to register.
    /// </summary>
    [DataContract]
    public class RegisterHostSpec
    {
        /// <summary>
        /// User name on the host.
        /// </summary>
        [DataMember(Name = "username")]
        public String Username { get; set; }

        /// <summary>
        /// Password of the user.
        /// </summary>
        [DataMember(Name = "password")]
        public String Password { get; set; }

        /// <summary>
        /// Protocol to reach the host.
        /// </summary>
        [DataMember(Name = "protocol")]
        public String Protocol { get; set; }
    }
}
