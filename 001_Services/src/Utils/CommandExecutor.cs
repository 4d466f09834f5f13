/*
 * Wrappers that run a delegate as a platform service command and hand back only the resulting task
 * id. Each of the four methods rejects a null delegate and passes a lambda to
 * ServiceCommandExecutor.ExecuteFunction under the caller's member name. Inside that lambda,
 * normal completion becomes a complete response and any exception becomes a fail response. The
 * response then goes to CommandHelper.ValidateOperationResultValue before its TaskId is wrapped in
 * an AsyncResult. The variants differ only in whether the delegate returns a result and whether it
 * receives the ICommandExecutionContext.
 */
using System;
using System.Runtime.CompilerServices;
using LanroLia.Common.Command;
using LanroLia.Common.DTO;
using LanroLia.Core.Command.Executors;
using LanroLia.DTO;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Common.Log.Extensions;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils
{
    public static class CommandExecutor
    {
        /// <summary>
        /// Without an explicit name, CallerMemberName supplies the calling member, so a call from a
        /// method named RegisterHost runs the command as RegisterHost.
        /// </summary>
        public static AsyncResult ExecuteCommandAsync(Action command,[CallerMemberName] string commandName = null)
        {
            if(command == null)
                throw new ArgumentNullException(nameof(command));

            var commandResponse = ServiceCommandExecutor.ExecuteFunction(context =>
                                        {
                                            try
                                            {
                                                command();

                                                // A void command completes with a null result; the
                                                // cast picks which Complete overload takes that
                                                // null.
                                                var operationResult = DtoOperationResult.Complete((string)null);
                                                return CommandResponse.CreateCompleteResponse(operationResult);
                                            }
                                            catch(Exception ex)
                                            {
                                                // Catching here keeps the command's exception inside
                                                // the lambda; it becomes the response's operation
                                                // result instead of escaping.
                                                return CommandResponse.CreateFailResponseWithOperationResult(ex);
                                            }
                                        }, commandName);

            CommandHelper.ValidateOperationResultValue(commandResponse);

            return new AsyncResult(commandResponse.TaskId);
        }

        public static AsyncResult ExecuteCommandWithContextAsync(Action<ICommandExecutionContext> command,[CallerMemberName] string commandName = null)
        {
            if(command == null)
                throw new ArgumentNullException(nameof(command));

            // Same flow as the Action overload, except the delegate receives the execution context
            // that ExecuteFunction passes to the lambda.
            var commandResponse = ServiceCommandExecutor.ExecuteFunction(context =>
                                        {
                                            try
                                            {
                                                command(context);

                                                var operationResult = DtoOperationResult.Complete((string)null);
                                                return CommandResponse.CreateCompleteResponse(operationResult);
                                            }
                                            catch(Exception ex)
                                            {
                                                return CommandResponse.CreateFailResponseWithOperationResult(ex);
                                            }
                                        }, commandName);

            CommandHelper.ValidateOperationResultValue(commandResponse);

            return new AsyncResult(commandResponse.TaskId);
        }

        /// <summary>
        /// The constraint requires T to be a reference type with a public parameterless
        /// constructor. The object the delegate returns, possibly null, becomes the complete
        /// result.
        /// </summary>
        public static AsyncResult ExecuteCommandAsync<T>(Func<T> command, [CallerMemberName] string commandName = null) where T : class, new()
        {
            if(command == null)
                throw new ArgumentNullException(nameof(command));

            var commandResponse = ServiceCommandExecutor.ExecuteFunction(context =>
                                        {
                                            try
                                            {
                                                var result = command.Invoke();
                                                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete(result));
                                            }
                                            catch(Exception ex)
                                            {
                                                return CommandResponse.CreateFailResponseWithOperationResult(ex);
                                            }
                                        }, commandName);

            CommandHelper.ValidateOperationResultValue(commandResponse);

            return new AsyncResult(commandResponse.TaskId);
        }

        /// <summary>
        /// Combines the two variants above: the delegate gets the execution context, and its return
        /// value becomes the complete result.
        /// </summary>
        public static AsyncResult ExecuteCommandWithContextAsync<T>(Func<ICommandExecutionContext, T> command, [CallerMemberName] string commandName = null) where T : class, new()
        {
            if(command == null)
                throw new ArgumentNullException(nameof(command));

            var commandResponse = ServiceCommandExecutor.ExecuteFunction(context =>
                                        {
                                            try
                                            {
                                                var result = command.Invoke(context);
                                                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete(result));
                                            }
                                            catch(Exception ex)
                                            {
                                                return CommandResponse.CreateFailResponseWithOperationResult(ex);
                                            }
                                        }, commandName);

            CommandHelper.ValidateOperationResultValue(commandResponse);

            return new AsyncResult(commandResponse.TaskId);
        }

    }
}
