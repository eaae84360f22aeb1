// Stand-in for Rhino's RhinoCommon (Rhino.RhinoApp): Rhino can't run here. The command line is standard
// output, Rhino's single UI thread is one lock, and scripts run the loaded plug-in's commands by name.
using Rhino.Commands;
using System;

namespace Rhino
{
    /// <summary>
    /// The Rhino application: its command line, its UI thread and its script runner.
    /// </summary>
    public static class RhinoApp
    {
        private static readonly object uiThread = new object();

        /// <summary>
        /// Print a line on the command line.
        /// </summary>
        /// <param name="message">The line to print</param>
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Run a delegate on the UI thread; here at once, under the one lock that stands for that thread.
        /// </summary>
        /// <param name="method">The delegate to run</param>
        /// <param name="args">Its arguments</param>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            lock (uiThread)
            {
                method.DynamicInvoke(args);
            }
        }

        /// <summary>
        /// Run a command macro: each word names a loaded command (case-insensitive, leading _, - and ! ignored).
        /// </summary>
        /// <param name="script">The macro</param>
        /// <param name="echo">Whether Rhino would echo the macro</param>
        /// <returns>False for an unknown command or one that did not succeed</returns>
        public static bool RunScript(string script, bool echo)
        {
            lock (uiThread)
            {
                foreach (string word in script.Split(new char[0], StringSplitOptions.RemoveEmptyEntries))
                {
                    Command command = Command.Find(word.TrimStart('_', '-', '!'));
                    if (command == null)
                    {
                        WriteLine($"Unknown command: {word}");
                        return false;
                    }
                    if (command.Run(RhinoDoc.ActiveDoc, RunMode.Scripted) != Result.Success)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
