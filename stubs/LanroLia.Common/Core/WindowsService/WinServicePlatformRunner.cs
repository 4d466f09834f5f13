// Stand-in for the LanroLia platform framework: runs the platform as a service (no console), stopped by the service manager's SIGTERM.
namespace LanroLia.Core.WindowsService
{
    public class WinServicePlatformRunner : PlatformRunner
    {
        protected override void Report(string message)
        {
        }
    }
}
