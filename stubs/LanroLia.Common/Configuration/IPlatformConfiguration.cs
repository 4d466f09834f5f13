// Stand-in for the LanroLia platform framework: what the program configures before the platform starts.
using System;
using System.Collections.Generic;
using LanroLia.Common.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Common.Configuration
{
    /// <summary>
    /// Configuration of the platform: version, services and the components to run.
    /// </summary>
    public interface IPlatformConfiguration
    {
        string BuildVersion { get; set; }

        PlatformComponents PlatformComponents { get; }

        /// <summary>
        /// Registers the instance made by <paramref name="factory"/> as a platform service of type <typeparamref name="T"/>.
        /// </summary>
        void RegisterService<T>(Func<IPlatformConfiguration, T> factory) where T : class;
    }

    /// <summary>
    /// The components the platform starts, in bind order.
    /// </summary>
    public class PlatformComponents
    {
        public List<Type> Types { get; } = new List<Type>();

        public PlatformComponents Bind<T>() where T : PlatformComponent, new()
        {
            Types.Add(typeof(T));
            return this;
        }
    }

    public class PlatformConfiguration : IPlatformConfiguration
    {
        public string BuildVersion { get; set; }

        public PlatformComponents PlatformComponents { get; } = new PlatformComponents();

        public IServiceCollection Services { get; } = new ServiceCollection();

        public void RegisterService<T>(Func<IPlatformConfiguration, T> factory) where T : class
        {
            Services.AddSingleton<T>(sp => factory(this));
        }
    }
}
