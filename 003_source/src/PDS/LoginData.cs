using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Sign-in request data.
    /// </summary>
    [DataContract]
    public class LoginData
    {
        /// <summary>
        /// User name.
        /// </summary>
        [DataMember(Name = "username")]
        public String Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        [DataMember(Name = "password")]
        public String Password { get; set; }

        /// <summary>
        /// Keep the session for long.
        /// </summary>
        [DataMember(Name = "autologin")]
        public Boolean Autologin { get; set; }
    }
}
