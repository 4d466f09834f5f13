// Stand-in for the LanroLia platform framework: marks the method that handles a plug-in command.
using System;

namespace LanroLia.Common.ComponentModel.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PluginCommandHandlerAttribute : Attribute
    {
        public PluginCommandHandlerAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
