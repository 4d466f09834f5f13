// Stand-in for the LanroLia platform framework: base of the plug-ins, dispatching commands to their handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanroLia.Common.Command;
using LanroLia.Common.ComponentModel.Plugin.Attributes;
using LanroLia.Common.DTO;

namespace LanroLia.Common.ComponentModel.Plugin
{
    /// <summary>
    /// Plug-in: a component whose commands are the methods marked with <see cref="PluginCommandHandlerAttribute"/>.
    /// </summary>
    public abstract class PlatformPlugin : PlatformComponent
    {
        protected PlatformPlugin(ComponentInfo info) : base(info)
        {
        }

        public virtual IEnumerable<string> GetSupportedCommandNames()
        {
            return FindHandlers().Select(h => h.Key);
        }

        /// <summary>
        /// Runs the handler of <paramref name="name"/> with <paramref name="args"/> in order; the context goes to its
        /// <see cref="ICommandExecutionContext"/> parameter.
        /// </summary>
        public DtoOperationResult ExecuteCommand(string name, object[] args, ICommandExecutionContext context)
        {
            var handler = FindHandlers().FirstOrDefault(h => h.Key == name).Value;
            if (handler == null)
            {
                return DtoOperationResult.Failed(new NotSupportedException($"Command '{name}' is not supported by {Info?.Name}."));
            }

            var next = 0;
            var values = handler.GetParameters()
                .Select(p => p.ParameterType == typeof(ICommandExecutionContext) ? context : args?.ElementAtOrDefault(next++))
                .ToArray();
            try
            {
                return (DtoOperationResult)handler.Invoke(this, values);
            }
            catch (TargetInvocationException e)
            {
                Logger?.Error(e.InnerException, $"Command '{name}' failed.");
                return DtoOperationResult.Failed(e.InnerException);
            }
        }

        internal bool HasCommandHandler(string name)
        {
            return FindHandlers().Any(h => h.Key == name);
        }

        private IEnumerable<KeyValuePair<string, MethodInfo>> FindHandlers()
        {
            return GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => new KeyValuePair<string, MethodInfo>(m.GetCustomAttribute<PluginCommandHandlerAttribute>()?.CommandName, m))
                .Where(h => h.Key != null);
        }
    }
}
