// Stand-in for the LanroLia platform framework: context of a command run by the platform.
namespace LanroLia.Common.Command
{
    /// <summary>
    /// Context of a running command.
    /// </summary>
    public interface ICommandExecutionContext
    {
    }
}
