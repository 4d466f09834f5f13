// Stand-in for the LanroLia platform framework: context of a command run by the platform.
namespace LanroLia.Common.Command
{
    /// <summary>
    /// Context of a running command.
    /// </summary>
    public interface ICommandExecutionContext
    {
        /// <summary>
        /// Identifier of the task that runs the command; null when it runs in the caller.
        /// </summary>
        string TaskId { get; }
    }
}
