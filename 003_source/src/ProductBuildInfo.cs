/*
 * Gathers the assembly's version, title, product, company and build configuration as compile-time
 * string constants in one internal class that has no other members.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LanroLia
{
    internal class ProductBuildInfo
    {
        public const String AssemblyVersion = "2.4.0";
        public const String AssemblyCopyright = "Copyright 2021 XXX";
        /// <summary>
        /// The file version has a fourth numeric part, while the assembly and informational
        /// versions have three.
        /// </summary>
        public const String AssemblyFileVersion = "2.4.0.0";
        public const String AssemblyInformationalVersion = "2.4.0";
        public const String AssemblyTitle = "LanroLia.PerformanceDataService";
        public const String AssemblyProduct = "LanroLia PDS";
        public const String AssemblyCompany = "Example Vendor Ltd.";
        public const String AssemblyDescription = "Example Vendor Ltd.";
        public const String AssemblyConfiguration = "release";
    }
}
