// Stand-in for the LanroLia platform framework: the data of the service-host services.
using System.Collections.Generic;
using LanroLia.DTO;

namespace LanroLia.Common.DTO.Appliance
{
    public class DtoLogSettings : DtoBase
    {
        /// <summary>
        /// NLog level ordinal: 0 Trace .. 5 Fatal, 6 Off.
        /// </summary>
        public int LogLevel { get; set; }
    }

    public class DtoSaveZipLogsSettings : DtoBase
    {
        public List<string> SourceFiles { get; set; }

        public List<string> SourceDirectories { get; set; }

        public string DestinationZipLogsPath { get; set; }
    }

    public class DtoSaveZipLogs : DtoBase
    {
        /// <summary>
        /// Path of the zip file relative to the destination folder.
        /// </summary>
        public string LogsURL { get; set; }
    }

    public class DtoNetworkSettings : DtoBase
    {
        public string IpAddress { get; set; }
    }

    public class DtoServiceHostSettings : DtoBase
    {
        public string HostName { get; set; }

        public string IpAddress { get; set; }

        public string OsDescription { get; set; }
    }
}
