namespace LanroLia.PerformanceManagement
{
    /// <summary>
    /// Range into which performance samples are gathered; the second names are aliases of the first.
    /// </summary>
    public enum EDataSamplingRange
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no named member.
        /// </summary>
        SamplingNone = 1,
        SamplingMinute,
        SamplingHour,
        SamplingDay,
        SamplingMonth,
        SamplingSecond,

        /// <summary>
        /// Aliases share values with the first names, so ToString may return either name.
        /// </summary>
        Ticking = SamplingNone,
        Minutes = SamplingMinute,
        Hours = SamplingHour,
        Days = SamplingDay,
        Months = SamplingMonth,
        Seconds = SamplingSecond
    }
}
