namespace LanroLia.PerformanceManagement.ResourceMonitor
{
    /// <summary>
    /// A source of resource usage data.
    /// </summary>
    public interface IResourcesDataProvider
    {
    }
}
