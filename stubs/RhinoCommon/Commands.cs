// Stand-in for Rhino (RhinoCommon): commands and the command line.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.PlugIns;

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Failure = 3,
    }

    public enum RunMode
    {
        Interactive = 0,
    }

    public abstract class Command
    {
        protected Command()
        {
            PlugIn = PlugIn.Loading;
        }

        public PlugIn PlugIn { get; }

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino
{
    using Rhino.Commands;

    public static class RhinoApp
    {
        internal static readonly List<Command> RegisteredCommands = new List<Command>();

        /// <summary>Writes a line to the command history, which is the console here.</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>
        /// Runs the command with that English name on the active document, as typing it on the
        /// command line does; false when there is no such command or it did not succeed.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = script.Trim().TrimStart('_', '-', '!');
            Command command = RegisteredCommands.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                WriteLine($"Unknown command: {name}");
                return false;
            }

            if (echo)
            {
                WriteLine("Command: " + command.EnglishName);
            }

            return command.Run(RhinoDoc.ActiveDoc, RunMode.Interactive) == Result.Success;
        }
    }
}
