namespace LanroLia.PerformanceManagement.PerformanceControl.DTO
{
    /// <summary>
    /// DownloadLogResources turns each update into one file resource.
    /// </summary>
    public class DtoPerformanceLogUpdateInfo
    {
        /// <summary>
        /// Absolute path to the updated performance log
        /// </summary>
        public string LogResource { get; set; }
    }
}
