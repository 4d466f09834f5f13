/*
 * Carries the samples of one provider, pairing ProviderName with its PerformanceSamples; the
 * parameterless constructor allows creating it empty and setting both properties afterwards.
 */
using System.Collections.Generic;
using LanroLia.PerformanceManagement.CountersStore;

namespace LanroLia.PerformanceManagement.ResourceMonitor
{
    public class ResourceEndpointData
    {
        /// <summary>
        /// Api provider name
        /// </summary>
        public string ProviderName { get; set; }

        public IEnumerable<PerformanceCounterEntry> PerformanceSamples { get; set; }

        public ResourceEndpointData()
        {
        }

        public ResourceEndpointData(string providerName, IEnumerable<PerformanceCounterEntry> samplesData)
        {
            ProviderName = providerName;
            PerformanceSamples = samplesData;
        }
    }
}
