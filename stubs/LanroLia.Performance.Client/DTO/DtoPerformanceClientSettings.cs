// Stand-in for the Aerospike-backed metric store: the client's settings.
namespace LanroLia.Performance.Client.DTO
{
    /// <summary>
    /// Where the metric store keeps its tables: a folder, relative to the program's folder or absolute.
    /// </summary>
    public class DtoPerformanceClientSettings
    {
        public string DataFolder { get; set; }
    }
}
