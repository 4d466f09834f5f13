/*
 * Holds username, password and protocol strings as settable properties on a sealed DtoBase
 * subclass.
 */
using LanroLia.DTO;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.DTO
{
    public sealed class DtoRegisterHostSettings : DtoBase
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Protocol { get; set; }
    }
}
