namespace LanroLia.PerformanceManagement.LogsManagement.Store
{
    /// <summary>
    /// Resolves the counters of a performance log.
    /// </summary>
    internal interface IPerformanceLogCounterNameResolver
    {
    }
}
