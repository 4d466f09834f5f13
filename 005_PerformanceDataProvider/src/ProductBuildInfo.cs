/*
 * Build metadata for the performance data provider assembly, held as compile-time string
 * constants. The values match the service's own build info, including the title and version.
 */
namespace LanroLia
{
    internal class ProductBuildInfo
    {
        /// <summary>
        /// Because this is a const, its value is built into any code in this assembly that reads
        /// it, so a change takes effect only after a rebuild.
        /// </summary>
        public const string AssemblyVersion = "2.4.0";
        public const string AssemblyCopyright = "Copyright 2021 XXX";
        public const string AssemblyFileVersion = "2.4.0.0";
        public const string AssemblyInformationalVersion = "2.4.0";
        public const string AssemblyTitle = "LanroLia.PerformanceDataService";
        public const string AssemblyProduct = "LanroLia PDS";
        public const string AssemblyCompany = "MiveRel Software Inc.";
        public const string AssemblyDescription = "MiveRel Software Inc.";
        public const string AssemblyConfiguration = "release";
    }
}
