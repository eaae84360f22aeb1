using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.UI;
using System.IO;
using System.Linq;
using System;

/// <summary>
/// RhinoPilotHelperModule for MCP
/// </summary>
namespace RhinoPilotHelperPlugin.Commands
{
    /// <summary>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click Project ->
    /// Show All Files to see it in the Solution Explorer window).</para>
    /// </summary>
    public class RPHStartCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// Rhino constructs each command class once when it loads the plug-in, and the constructor
        /// publishes that object through Instance.
        /// </summary>
        public RPHStartCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the RPHStartCommand command.</summary>
        public static RPHStartCommand Instance { get; private set; }

        /// <summary>
        /// This is the name typed at the Rhino command line. The status command tells users to type
        /// 'rphstart', so renaming this means updating that text too.
        /// </summary>
        public override string EnglishName => "rphstart";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Instance is assigned in the plug-in constructor, so it is null only when the plug-in
            // object has not been created.
            RhinoPilotHelperPlugin rhinoPilotHelperPlugin = RhinoPilotHelperPlugin.Instance;
            if (rhinoPilotHelperPlugin == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper plugin not found.");
                return Result.Failure;
            }

            // The plug-in constructor creates the controller, so this is non-null whenever the
            // plug-in exists. The server inside it is only created by StartServer.
            RhinoPilotHelperServerController serverController = rhinoPilotHelperPlugin.ServerController;
            if (serverController == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper server controller not found.");
                return Result.Failure;
            }

            // Start reports a bind failure on the command line and does not throw, so the success
            // message below prints either way. If the server is already running, Start prints a
            // notice and leaves the existing listener alone.
            serverController.StartServer(); // Start the TCP server

            RhinoApp.WriteLine("PilotHelper started successfully, you can now start using the MCP server.");
            
            return Result.Success;
        }
    }

    /// <summary>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click Project ->
    /// Show All Files to see it in the Solution Explorer window).</para>
    /// </summary>
    public class RPHStopCommand : Rhino.Commands.Command
    {
        public RPHStopCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the RPHStopCommand command.</summary>
        public static RPHStopCommand Instance { get; private set; }

        public override string EnglishName => "rphstop";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoPilotHelperPlugin rhinoPilotHelperPlugin = RhinoPilotHelperPlugin.Instance;
            if (rhinoPilotHelperPlugin == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper plugin not found.");
                return Result.Failure;
            }

            RhinoPilotHelperServerController serverController = rhinoPilotHelperPlugin.ServerController;
            if (serverController == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper server controller not found.");
                return Result.Failure;
            }

            // StopServer also discards the server object, so the next rphstart builds a new one.
            // Calling this when no server exists does nothing.
            serverController.StopServer(); // Stop the TCP server

            RhinoApp.WriteLine("RhinoPilot-Helper stopped successfully.");
            
            return Result.Success;
        }
    }

    /// <summary>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click Project ->
    /// Show All Files to see it in the Solution Explorer window).</para>
    /// </summary>
    public class RPHStatusCommand : Rhino.Commands.Command
    {
        public RPHStatusCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the RPHStatusCommand command.</summary>
        public static RPHStatusCommand Instance { get; private set; }

        public override string EnglishName => "rphstatus";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Any exception during probing ends here as a Failure result with a message, instead
            // of escaping into Rhino.
            try
            {
                RhinoApp.WriteLine("=== RhinoPilotHelper Server Status ===");
                
                RhinoPilotHelperPlugin rhinoPilotHelperPlugin = RhinoPilotHelperPlugin.Instance;
                if (rhinoPilotHelperPlugin == null)
                {
                    RhinoApp.WriteLine("RhinoPilot-Helper plugin not found.");
                    return Result.Failure;
                }

                RhinoPilotHelperServerController serverController = rhinoPilotHelperPlugin.ServerController;
                if (serverController == null)
                {
                    RhinoApp.WriteLine("RhinoPilot-Helper server controller not found.");
                    return Result.Failure;
                }

                // Check server status
                bool isRunning = serverController.IsServerRunning();
                RhinoApp.WriteLine($"Server Status: {(isRunning ? "Running" : "Stopped")}");
                
                // GetServerInfo returns null only when no server object exists, so the null branch
                // below covers a server stopped between the two calls.
                if (isRunning)
                {
                    // Get server information
                    ServerInfo serverInfo = serverController.GetServerInfo();
                    if (serverInfo != null)
                    {
                        RhinoApp.WriteLine($"Port: {serverInfo.Port}");
                        // StartTime is the local time the controller recorded on its last
                        // StartServer call.
                        RhinoApp.WriteLine($"Started: {serverInfo.StartTime:yyyy-MM-dd HH:mm:ss}");
                        RhinoApp.WriteLine($"Uptime: {DateTime.Now - serverInfo.StartTime:hh\\:mm\\:ss}");
                        
                        // Test port connectivity
                        bool portOpen = IsPortOpen("127.0.0.1", serverInfo.Port);
                        RhinoApp.WriteLine($"Port {serverInfo.Port} Accessible: {(portOpen ? "Yes" : "No")}");
                        
                        if (portOpen)
                        {
                            RhinoApp.WriteLine($"Server URL: http://127.0.0.1:{serverInfo.Port}");
                            RhinoApp.WriteLine("✓ Server is online and accessible");
                        }
                        else
                        {
                            RhinoApp.WriteLine("⚠ Server is running but port is not accessible");
                        }
                    }
                    else
                    {
                        RhinoApp.WriteLine("⚠ Server is running but status unavailable");
                    }
                }
                else
                {
                    RhinoApp.WriteLine("✗ Server is not running");
                    RhinoApp.WriteLine("Use 'rphstart' command to start the server");
                }
                
                RhinoApp.WriteLine("=====================================");
                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error checking server status: {ex.Message}");
                return Result.Failure;
            }
        }
        
        /// <summary>
        /// Check if a TCP port is open
        /// </summary>
        /// <param name="host">Host address</param>
        /// <param name="port">Port number</param>
        /// <returns>True if the port is open</returns>
        private bool IsPortOpen(string host, int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);
                    // The wait is capped at 2 seconds, so an unreachable port blocks the command
                    // line for at most that long. Disposing the client on return drops a connect
                    // that is still pending.
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2));
                    if (!success)
                    {
                        // Not connected in time: disposing the client cancels the attempt
                        return false;
                    }
                    // EndConnect rethrows a connect error such as a refused connection, and the
                    // catch below turns it into false. At this point success is always true.
                    client.EndConnect(result);
                    return success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
    
    /// <summary>
    /// Command to dump the current state of the RhinoPilotHelper MCP for troubleshooting
    /// </summary>
    public class RPHDumpStateCommand : Rhino.Commands.Command
    {
        public RPHDumpStateCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the RPHDumpStateCommand command.</summary>
        public static RPHDumpStateCommand Instance { get; private set; }

        public override string EnglishName => "rphdumpstate";

        /// <summary>
        /// DumpState catches its own errors and prints them, so this command returns Success even
        /// when the report or the file write fails.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoPilotHelperPlugin rhinoPilotHelperPlugin = RhinoPilotHelperPlugin.Instance;
            if (rhinoPilotHelperPlugin == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper plugin not found.");
                return Result.Failure;
            }

            RhinoPilotHelperServerController serverController = rhinoPilotHelperPlugin.ServerController;
            if (serverController == null)
            {
                RhinoApp.WriteLine("RhinoPilot-Helper server controller not found.");
                return Result.Failure;
            }

            // Output diagnostic information
            DumpState(serverController, doc);
            
            return Result.Success;
        }
        
        /// <summary>
        /// Dump the current state of the RhinoPilotHelper MCP to the Rhino command line
        /// </summary>
        /// <param name="controller">The RhinoPilotHelper server controller</param>
        /// <param name="doc">The active Rhino document</param>
        private void DumpState(RhinoPilotHelperServerController controller, RhinoDoc doc)
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("==================================================");
                sb.AppendLine("       RHINOPILOTHELPER STATE DUMP REPORT         ");
                sb.AppendLine("==================================================");
                sb.AppendLine($"Date and Time: {DateTime.Now}");
                sb.AppendLine($"Plugin Loaded: {(RhinoPilotHelperPlugin.Instance != null ? "Yes" : "No")}");
                
                // Server status
                bool isRunning = controller.IsServerRunning();
                sb.AppendLine($"Server Running: {(isRunning ? "Yes" : "No")}");
                
                // Get server info if available
                ServerInfo serverInfo = controller.GetServerInfo();
                if (serverInfo != null)
                {
                    sb.AppendLine($"Server Port: {serverInfo.Port}");
                    sb.AppendLine($"Server Start Time: {serverInfo.StartTime}");
                    sb.AppendLine($"Server Uptime: {DateTime.Now - serverInfo.StartTime}");
                }
                
                // Network info
                sb.AppendLine("\nNETWORK INFORMATION:");
                // This inner try lets a DNS or probe failure be recorded in the report while the
                // Rhino and system sections still print.
                try
                {
                    // Get network interfaces
                    sb.AppendLine("Machine Name: " + Environment.MachineName);
                    
                    // Get IP addresses using System.Net.Dns
                    sb.AppendLine("IP Addresses:");
                    // Lists every address DNS returns for the local host name. Any address that is
                    // not IPv4 is labelled IPv6.
                    var hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    foreach (var ip in hostEntry.AddressList)
                    {
                        sb.AppendLine($"  - {ip} ({(ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? "IPv4" : "IPv6")})");
                    }
                    
                    // Try to test if port is actually accessible
                    if (isRunning && serverInfo != null)
                    {
                        try
                        {
                            using (var client = new System.Net.Sockets.TcpClient())
                            {
                                var result = client.BeginConnect("127.0.0.1", serverInfo.Port, null, null);
                                // This probe waits only 1 second, shorter than the 2 seconds used
                                // by rphstatus.
                                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                                
                                // A timeout is reported as "NOT accessible". A refused connection
                                // instead makes EndConnect throw, and that is reported on the
                                // ERROR line below.
                                if (success)
                                {
                                    client.EndConnect(result);
                                    sb.AppendLine($"Port {serverInfo.Port} is accessible from localhost");
                                }
                                else
                                {
                                    sb.AppendLine($"WARNING: Port {serverInfo.Port} is NOT accessible from localhost");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            sb.AppendLine($"ERROR testing port: {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    sb.AppendLine($"Error getting network info: {ex.Message}");
                }
                
                // Rhino info
                sb.AppendLine("\nRHINO STATE:");
                // doc can be null when no document is active. The null-conditional keeps the
                // report going, and the block below is skipped.
                sb.AppendLine($"Active Document: {doc?.Name ?? "None"}");
                if (doc != null)
                {
                    sb.AppendLine($"Document Path: {doc.Path}");
                    sb.AppendLine($"Document Unit System: {doc.ModelUnitSystem}");
                    sb.AppendLine($"Objects in Document: {doc.Objects.Count}");
                    // In RhinoCommon the two flags are includeLights and includeGrips, so selected
                    // lights and grips are not counted.
                    sb.AppendLine($"Selected Objects: {doc.Objects.GetSelectedObjects(false, false).Count()}");
                }
                
                // System info
                sb.AppendLine("\nSYSTEM INFORMATION:");
                sb.AppendLine($"OS Version: {Environment.OSVersion}");
                sb.AppendLine($"64-bit OS: {Environment.Is64BitOperatingSystem}");
                sb.AppendLine($"64-bit Process: {Environment.Is64BitProcess}");
                sb.AppendLine($"ProcessorCount: {Environment.ProcessorCount}");
                sb.AppendLine($".NET Runtime: {Environment.Version}");
                sb.AppendLine($"Current Directory: {Environment.CurrentDirectory}");
                
                sb.AppendLine("==================================================");
                // The report is printed before the file write, so the console copy survives if
                // writing the file fails.
                RhinoApp.WriteLine(sb.ToString());
                
                // Save to a file as well
                var fileName = $"RPH_State_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt";
                // This is the current user's Desktop folder. If it cannot be resolved or written,
                // the catch below reports the error.
                var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
                File.WriteAllText(filePath, sb.ToString());
                RhinoApp.WriteLine($"State dump saved to: {filePath}");
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error dumping state: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click Project ->
    /// Show All Files to see it in the Solution Explorer window).</para>
    /// </summary>
    public class RPHVersionCommand : Rhino.Commands.Command
    {
        public RPHVersionCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the RPHVersionCommand command.</summary>
        public static RPHVersionCommand Instance { get; private set; }

        public override string EnglishName => "rphversion";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Display version number
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            RhinoApp.WriteLine($"RhinoPilotHelper plugin version {version}");
            
            return Result.Success;
        }
    }
}
