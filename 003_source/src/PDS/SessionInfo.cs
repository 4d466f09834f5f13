using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    [DataContract]
    public class SessionInfo
    {
        /// <summary>
        /// User id.
        /// </summary>
        [DataMember(Name = "uid")]
        public String Uid { get; set; }

        /// <summary>
        /// User name.
        /// </summary>
        [DataMember(Name = "username")]
        public String Username { get; set; }

        /// <summary>
        /// E-mail address.
        /// </summary>
        [DataMember(Name = "email")]
        public String Email { get; set; }
    }
}
