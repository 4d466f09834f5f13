namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors
{
    /// <summary>
    /// Kind of a counter's metric: a gauge value as it is, or a growing counter read as a rate per second.
    /// </summary>
    public enum MetricType
    {
        Gauge,
        /// <summary>
        /// Counter values become per-second differences in PerformanceDataSelector.
        /// </summary>
        Counter
    }
}
