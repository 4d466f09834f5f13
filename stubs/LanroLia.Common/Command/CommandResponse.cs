// Stand-in for the LanroLia platform framework: answers of commands run by the platform, and running them as tasks.
using System;
using LanroLia.Common;
using LanroLia.Common.Command;
using LanroLia.Common.DTO;

namespace LanroLia.Common.Command
{
    /// <summary>
    /// Answer of a command: the task that runs it, or its operation result.
    /// </summary>
    public class CommandResponse
    {
        public string TaskId { get; set; }

        public DtoOperationResult OperationResult { get; set; }

        public static CommandResponse CreateCompleteResponse(DtoOperationResult operationResult)
        {
            return new CommandResponse { OperationResult = operationResult };
        }

        public static CommandResponse CreateFailResponseWithOperationResult(Exception exception)
        {
            return new CommandResponse { OperationResult = DtoOperationResult.Failed(exception) };
        }
    }

    public static class CommandHelper
    {
        /// <summary>
        /// Throws when the response carries a failed operation result.
        /// </summary>
        public static void ValidateOperationResultValue(CommandResponse response)
        {
            if (response?.OperationResult != null && !response.OperationResult.IsSuccess)
            {
                throw new InvalidOperationException(response.OperationResult.Message);
            }
        }
    }
}

namespace LanroLia.Core.Command.Executors
{
    /// <summary>
    /// Runs service functions as background tasks of the platform.
    /// </summary>
    public static class ServiceCommandExecutor
    {
        internal static IPlatform Platform { get; set; }

        /// <summary>
        /// Starts <paramref name="function"/> as a task; the response names the task, whose result is the function's operation result.
        /// </summary>
        public static CommandResponse ExecuteFunction(Func<ICommandExecutionContext, CommandResponse> function, string commandName)
        {
            var task = Platform.GetTaskManager().Run(commandName, context => function(context)?.OperationResult);
            return new CommandResponse { TaskId = task.Id };
        }
    }
}
