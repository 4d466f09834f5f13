// Stand-in for the LanroLia platform framework: the service's log level and log collection.
using LanroLia.Common.Command;
using LanroLia.Common.DTO.Appliance;

namespace LanroLia.Common.Services
{
    public interface ILogService
    {
        DtoLogSettings GetLogSettings();

        /// <summary>
        /// Sets the lowest level that the log takes; throws for a level NLog does not know.
        /// </summary>
        void SetLogSettings(DtoLogSettings settings);

        /// <summary>
        /// Zips the given files and folders into the destination folder.
        /// </summary>
        DtoSaveZipLogs ZipAndSaveLogs(DtoSaveZipLogsSettings settings, ICommandExecutionContext context);
    }
}
