// Stand-in for the LanroLia platform framework: base of the components the platform binds and runs.
using System;
using LanroLia.Common.Log;
using NLog;

namespace LanroLia.Common.ComponentModel
{
    /// <summary>
    /// Component started by the platform in bind order and disposed when it stops.
    /// </summary>
    public abstract class PlatformComponent : IDisposable
    {
        protected PlatformComponent(ComponentInfo info)
        {
            Info = info;
            Logger = PlatformLogManager.GetDefaultLogger(info?.Name);
        }

        public ComponentInfo Info { get; }

        public ILogger Logger { get; protected set; }

        /// <summary>
        /// Starts the component; false when it failed.
        /// </summary>
        public bool Initialize(IPlatform platform)
        {
            return OnInitialize(platform);
        }

        protected abstract bool OnInitialize(IPlatform platform);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
