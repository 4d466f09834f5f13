/*
 * Command name constants; nameof makes each value equal its own identifier, so renaming one
 * changes the string.
 */
namespace LanroLia.Platform.Plugin.PerformanceDataProvider.DTO
{
    public static class PdpCommandNames
    {
        public const string RegisterHost = nameof(RegisterHost);
        public const string QueryHostResourceMonitor = nameof(QueryHostResourceMonitor);
    }
}
