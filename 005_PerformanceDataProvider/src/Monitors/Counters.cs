/*
 * Defines named counters that turn one raw metric record of type T into a single double through a
 * selector delegate. The non-generic base holds the name, an Id taken from the name's hash and the
 * metric kind, so differently typed counters can share one array. Gauge and Counter only fix that
 * kind.
 */
using System;
using System.Runtime.CompilerServices;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.ResourceMonitor;
using LanroLia.Utils.Extensions;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors
{
    public abstract class CounterBase
    {
        public int Id { get; }
        public string Name { get; }
        public MetricType MetricType { get; }

        protected CounterBase(string name, MetricType metricType)
        {
            // A null, empty or whitespace name is rejected, because both Name and Id are derived
            // from it.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name is null or empty.", nameof(name));

            Name= name;
            // Counters with equal names get equal Ids.
            Id = name.GetHashCode();
            MetricType = metricType;
        }

        public override string ToString()
        {
            return $"ID: {Id} Name: {Name}";
        }
    }

    public abstract class CounterBase<T> : CounterBase
    {
        /// <summary>
        /// The selector is required, and a null one is rejected here so GetValue never has to check
        /// it.
        /// </summary>
        protected CounterBase(string name, MetricType metricType, Func<T, double> getValue)
            : base(name, metricType)
        {
            if (getValue == null)
                throw new ArgumentNullException(nameof(getValue));

            _getValue = getValue;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetValue(T metric)
        {
            return _getValue.Invoke(metric);
        }

        private readonly Func<T, double> _getValue;
    }

    public class Gauge<T> : CounterBase<T>
    {
        public Gauge(string name, Func<T, double> getValue) 
            : base(name, MetricType.Gauge, getValue)
        {
        }
    }

    public class Counter<T> : CounterBase<T>
    {
        public Counter(string name, Func<T, double> getValue) 
            :base(name, MetricType.Counter, getValue)
        {
        }
    }
}
