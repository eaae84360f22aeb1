// Stand-in for Rhino's RhinoCommon (Rhino.Commands and Rhino.PlugIns): Rhino can't run here. A command
// registers itself when constructed, as Rhino registers the commands of a loaded plug-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Commands
{
    /// <summary>
    /// What a command returns.
    /// </summary>
    public enum Result
    {
        Success = 0,
        Failure = 3
    }

    /// <summary>
    /// How a command is run.
    /// </summary>
    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1
    }

    /// <summary>
    /// A command that a plug-in adds to Rhino.
    /// </summary>
    public abstract class Command
    {
        private static readonly List<Command> registered = new List<Command>();

        /// <summary>
        /// Registers the command.
        /// </summary>
        protected Command()
        {
            lock (registered)
            {
                registered.Add(this);
            }
        }

        /// <summary>
        /// The name typed to run the command.
        /// </summary>
        public abstract string EnglishName { get; }

        /// <summary>
        /// Run the command.
        /// </summary>
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal static Command Find(string name)
        {
            lock (registered)
            {
                return registered.LastOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }
    }
}

namespace Rhino.PlugIns
{
    /// <summary>
    /// The one class of a plug-in that Rhino creates when it loads it.
    /// </summary>
    public abstract class PlugIn
    {
    }
}
