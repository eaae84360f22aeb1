using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Does Rhino's part for the RhinoPilotHelper plug-in
/// </summary>
namespace RhinoPilotHelperExample
{
    /// <summary>
    /// Loads the plug-in as Rhino does, then runs each command line read from standard input until it ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Load a plug-in assembly as Rhino does: create its PlugIn class, then each of its Command classes
        /// </summary>
        /// <param name="assembly">The plug-in assembly</param>
        public static void LoadPlugIn(Assembly assembly)
        {
            Type[] types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToArray();
            foreach (Type type in types.Where(typeof(PlugIn).IsAssignableFrom).Concat(types.Where(typeof(Command).IsAssignableFrom)))
            {
                Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// Load the RhinoPilotHelper plug-in, then run each command line until input ends
        /// </summary>
        public static void Main()
        {
            LoadPlugIn(Assembly.Load("RhinoPilotHelperPlugin"));
            RhinoApp.WriteLine("RhinoPilotHelper loaded. Commands: rphstart, rphstop, rphstatus, rphdumpstate, rphversion");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    RhinoApp.RunScript(line, false);
                }
            }
        }
    }
}
