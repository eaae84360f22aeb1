/*
 * Checks the server and Rhino's command-line commands through Host, all on one shared plug-in,
 * server and document, since Host turns off parallel test runs. The tests cover refused packets, a
 * long packet, a connection that keeps working after a refused packet, status before and after
 * rphstop, and the version and state-dump reports.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RhinoPilotHelperTests
{
    /// <summary>
    /// The server's packets and the five commands typed at Rhino's command line.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void ServerRefusesForeignPacketsStaleTimestampsAndUnknownTypes()
        {
            const string unauthorized = "Unauthorized request: invalid encryption or data format";
            Assert.Equal(unauthorized, (string)Host.SendRaw(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6 }))["message"]);
            // A timestamp five minutes old is refused with the same message as a packet that fails
            // to decrypt.
            Assert.Equal(unauthorized, (string)Host.Send("get_document_info", age: 5 * 60 * 1000)["message"]);
            Assert.Equal("Unknown command type: no_such_command", Host.Error("no_such_command"));
        }

        [Fact]
        public void ServerReadsAPacketOverSeveralReadsAndRecoversFromARefusedOne()
        {
            string points = string.Join(", ", Enumerable.Range(0, 120).Select(i => $"{{type: 'POINT', params: {{point: [{i}, 0, 0]}}}}"));
            Assert.Equal(120, ((JArray)Host.Result("create_objects", $"{{objects: [{points}]}}")["objects"]).Count);
            // Both packets go over one connection and only the last reply is returned, so success
            // shows the connection survived the refused "AAAA".
            Assert.Equal("success", (string)Host.SendRaw("AAAA", Host.Packet("get_current_layer"))["status"]);
        }

        [Fact]
        public void StatusReportsTheServerRunningThenStopped()
        {
            // Starts the server first, because an earlier test may have left it stopped.
            Host.Run("rphstart");
            string running = Host.Run("rphstatus");
            Assert.Contains("Server Status: Running", running);
            Assert.Contains("✓ Server is online and accessible", running);

            Assert.Contains("RhinoPilot-Helper stopped successfully.", Host.Run("rphstop"));
            string stopped = Host.Run("_RPHStatus");
            Assert.Contains("Server Status: Stopped", stopped);
            Assert.Contains("✗ Server is not running", stopped);
        }

        [Fact]
        public void VersionAndDumpStateReportThePlugIn()
        {
            Assert.Contains("RhinoPilotHelper plugin version 1.0.0.0", Host.Run("rphversion"));

            string dump = Host.Run("rphdumpstate");
            Assert.Contains("RHINOPILOTHELPER STATE DUMP REPORT", dump);
            Assert.Contains("Plugin Loaded: Yes", dump);
            // 21 is the length of "State dump saved to: ", and Trim drops any trailing carriage
            // return before the file is read and deleted.
            string path = dump.Split('\n').Single(l => l.StartsWith("State dump saved to: ")).Substring(21).Trim();
            Assert.Contains("RHINOPILOTHELPER STATE DUMP REPORT", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
