namespace LanroLia.PerformanceManagement.CountersStore
{
    /// <summary>
    /// Names of the stored counters by their ids.
    /// </summary>
    public interface IPerformanceCountersRegistry
    {
        /// <summary>
        /// Returns the name that counterId was registered under.
        /// </summary>
        string GetPerformanceCounterName(int counterId);
    }
}
