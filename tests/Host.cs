using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using RhinoPilotHelperExample;
using RhinoPilotHelperPlugin;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoPilotHelperTests
{
    /// <summary>
    /// The plug-in loaded once as example/ loads it, reached through Rhino's command line and as the MCP server reaches it.
    /// </summary>
    public static class Host
    {
        static Host()
        {
            Program.LoadPlugIn(Assembly.Load("RhinoPilotHelperPlugin"));
        }

        /// <summary>
        /// Run a command line and return what it printed.
        /// </summary>
        public static string Run(string script)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Assert.True(RhinoApp.RunScript(script, false));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Send a command type in an encrypted packet; the timestamp is now, less an age in milliseconds.
        /// </summary>
        public static JObject Send(string type, string parameters = "{}", long age = 0)
        {
            return SendRaw(Packet(type, parameters, age));
        }

        /// <summary>
        /// The encrypted packet of a command type; the timestamp is now, less an age in milliseconds.
        /// </summary>
        public static string Packet(string type, string parameters = "{}", long age = 0)
        {
            JObject packet = new JObject
            {
                ["data"] = new JObject { ["type"] = type, ["params"] = JObject.Parse(parameters) },
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - age
            };
            return Encrypt(packet.ToString(Formatting.None));
        }

        /// <summary>
        /// Send a command type and return the result of its success reply.
        /// </summary>
        public static JObject Result(string type, string parameters = "{}")
        {
            JObject reply = Send(type, parameters);
            Assert.True("success" == (string)reply["status"], reply.ToString());
            return (JObject)reply["result"];
        }

        /// <summary>
        /// Send a command type and return the message of its error reply.
        /// </summary>
        public static string Error(string type, string parameters = "{}")
        {
            JObject reply = Send(type, parameters);
            Assert.Equal("error", (string)reply["status"]);
            return (string)reply["message"];
        }

        /// <summary>
        /// Send packets as they are, one after the other on one connection, to the server on 127.0.0.1:1999,
        /// started with rphstart where it is not running; return the last reply.
        /// </summary>
        public static JObject SendRaw(params string[] packets)
        {
            if (!RhinoPilotHelperPlugin.RhinoPilotHelperPlugin.Instance.ServerController.IsServerRunning())
            {
                Run("rphstart");
            }
            using (TcpClient client = new TcpClient("127.0.0.1", 1999))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                byte[] buffer = new byte[65536];
                JObject reply = null;
                foreach (string packet in packets)
                {
                    stream.Write(Encoding.UTF8.GetBytes(packet));
                    string text = "";
                    for (reply = null; reply == null;)
                    {
                        int read = stream.Read(buffer);
                        Assert.True(read > 0, "the server closed the connection");
                        text += Encoding.UTF8.GetString(buffer, 0, read);
                        try
                        {
                            reply = JObject.Parse(text);
                        }
                        catch (JsonReaderException)
                        {
                        }
                    }
                }
                return reply;
            }
        }

        /// <summary>
        /// Base64(UTF-8(XOR-scrambled(Base64(AES-256-CBC(json))))), with the server's own keys.
        /// </summary>
        private static string Encrypt(string json)
        {
            string Key(string name) => (string)typeof(RhinoPilotHelperServer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            string xorKey = Key("XOR_KEY");
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromHexString(Key("ENCRYPTION_KEY"));
                byte[] iv = Encoding.UTF8.GetBytes(Key("ENCRYPTION_IV"));
                string encrypted = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(json), iv));
                string scrambled = new string(encrypted.Select((c, i) => (char)(c ^ xorKey[i % xorKey.Length])).ToArray());
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(scrambled));
            }
        }
    }
}
