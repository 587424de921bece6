// Small working replacement for Filament.Debugging (the maker's debug console): the attribute naming a command.
using System;

namespace Filament.Debugging
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        /// <summary>
        /// What is typed to run the command.
        /// </summary>
        public readonly string Name;

        public CommandAttribute(string inName, string inDescription)
        {
            Name = inName;
        }
    }
}
