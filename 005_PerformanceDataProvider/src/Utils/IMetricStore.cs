/*
 * Declares the read interface between resource monitors and the metric storage, plus the query
 * type that carries a time range and a sampling step.
 */
using System.Collections.Generic;
using LanroLia.Utils.Extensions;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Utils
{
    /// <summary>
    /// Store of the metric records that the resource monitors read.
    /// </summary>
    public interface IMetricStore
    {
        IEnumerable<T> GetMetrics<T>(MetricStoreQuery query) where T : DtoMetricBase;
    }

    /// <summary>
    /// Timestamps bound the range read, and the range and factor give the sampling step the store
    /// checks against its table interval.
    /// </summary>
    public sealed class MetricStoreQuery
    {
        public long TimestampFrom { get; set; }
        public long TimestampTo { get; set; }
        public int SamplingFactor { get; set; }
        public EDataSamplingRange SamplingRange { get; set; }
    }
}
