/*
 * Carries the one required power action that a request asks for; the action is serialized as its
 * string name, such as "shutdown" or "restart", through the enum's string converter.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Power state setting.
    /// </summary>
    [DataContract]
    public class PowerStateSettings
    {
        /// <summary>
        /// Power action.
        /// </summary>
        [Newtonsoft.Json.JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
        public enum PowerActionEnum
        {
            /// <summary>
            /// Numbering starts at 1, so the enum's default value 0 matches none of the named
            /// actions.
            /// </summary>
            [EnumMember( Value = "shutdown" )]
            ShutdownEnum = 1,

            [EnumMember( Value = "restart" )]
            RestartEnum = 2,

            [EnumMember( Value = "restartService" )]
            RestartServiceEnum = 3
        }

        /// <summary>
        /// Required power state
        /// </summary>
        [Required]
        [DataMember( Name = "powerAction" )]
        public PowerActionEnum PowerAction
        {
            get;
            set;
        }
    }
}
