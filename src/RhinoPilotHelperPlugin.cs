using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// RhinoPilotHelper plugin for MCP
/// </summary>
namespace RhinoPilotHelperPlugin
{
    /// <summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
    /// "Show All Files" to see it in the "Solution Explorer" window).</para>
    /// </summary>
    public class RhinoPilotHelperPlugin : PlugIn
    {
        /// <summary>
        /// The plug-in owns a single controller for its lifetime, and all commands reach the server
        /// through it.
        /// </summary>
        private RhinoPilotHelperServerController serverController;

        /// <summary>
        /// Initializes a new instance of the RhinoPilotHelperPlugin class
        /// </summary>
        public RhinoPilotHelperPlugin()
        {
            Instance = this;
            // The controller is created here and never replaced, so ServerController is non-null
            // once Rhino has constructed the plug-in.
            serverController = new RhinoPilotHelperServerController();
        }

        /// <summary>
        /// Gets the only instance of the RhinoPilotHelperPlugin plug-in.
        /// </summary>
        public static RhinoPilotHelperPlugin Instance { get; private set; }
        
        /// <summary>
        /// Gets the server controller for this plugin
        /// </summary>
        public RhinoPilotHelperServerController ServerController
        {
            get { return serverController; }
        }
    }

    /// <summary>
    /// TCP server that receives encrypted commands and runs them in the active document.
    /// </summary>
    public class RhinoPilotHelperServer
    {
        private string host;
        private int port;
        private bool running;
        private TcpListener listener;
        private Thread serverThread;
        private Functions.RhinoPilotHelperFunctions handler;
        /// <summary>
        /// The lock guards only `running`. listener and serverThread are read and written outside
        /// it.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// This hex string is converted to bytes by StringToByteArray. AES accepts only 16, 24 or
        /// 32 byte keys, so the string must be 32, 48 or 64 hex characters long and must match the
        /// client.
        /// </summary>
        private const string ENCRYPTION_KEY = "910d577b5910839c4214e847cd54b335f64a79c83725d08a6948b5a485b249e3";
        /// <summary>
        /// The IV is used as its UTF-8 bytes, which must be exactly 16 bytes for AES. It is the
        /// same for every message and must match the client.
        /// </summary>
        private const string ENCRYPTION_IV = "Ch43n4GheSswMjN3";

        // Additional static key for the second layer of encryption
        private const string XOR_KEY = "GyxvG8awlFTJ1opofWEivzfG";

        /// <summary>
        /// Initializes a new instance of the RhinoPilotHelperServer class.
        /// </summary>
        /// <param name="host">Host IP address</param>
        /// <param name="port">Port number</param>
        public RhinoPilotHelperServer(string host = "127.0.0.1", int port = 1999)
        {
            this.host = host;
            this.port = port;
            this.running = false;
            this.listener = null;
            this.serverThread = null;
            // One handler object is created here and shared by every client connection. Its calls
            // run on the UI thread through HandleClient.
            this.handler = new Functions.RhinoPilotHelperFunctions();
        }

        /// <summary>
        /// Start the TCP server
        /// </summary>
        public void Start()
        {
            lock (lockObject)
            {
                // running is set under the lock before the listener exists, so a concurrent second
                // Start returns here. A failure below resets it through Stop.
                if (running)
                {
                    RhinoApp.WriteLine("Server is already running");
                    return;
                }

                running = true;
            }

            try
            {
                // Create TCP listener - using IPAddress.Parse to use the configured host
                IPAddress ip = IPAddress.Parse(host);
                // Only the configured address is bound, by default the loopback address, which
                // accepts only local connections. A malformed host makes Parse throw, and the
                // catch below handles it.
                listener = new TcpListener(ip, port);
                listener.Start();
                
                // Start server thread
                serverThread = new Thread(ServerLoop);
                // A background thread does not keep the Rhino process alive when Rhino exits.
                serverThread.IsBackground = true;
                serverThread.Start();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Failed to start server: {ex.Message}");
                // Stop clears running and the listener, so a later Start can try to bind again.
                Stop();
            }
        }

        /// <summary>
        /// Stop the TCP server
        /// </summary>
        public void Stop()
        {
            lock (lockObject)
            {
                // running is cleared first so that ServerLoop and every client loop exit at their
                // next check. Client threads are not joined.
                running = false;
            }

            // Close listener
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                }
                catch { }
                listener = null;
            }

            // Wait for server thread to terminate
            if (serverThread != null && serverThread.IsAlive)
            {
                try
                {
                    // ServerLoop rechecks running at least every 500 ms, so the 1-second join
                    // normally sees it finish.
                    serverThread.Join(1000); // Wait up to 1 second
                }
                catch { }
                serverThread = null;
            }
        }

        /// <summary>
        /// Main server loop, accepts and handles client connections
        /// </summary>
        private void ServerLoop()
        {
            while (IsRunning())
            {
                try
                {
                    // Set a short timeout to allow checking IsRunning
                    listener.Server.ReceiveTimeout = 1000;
                    listener.Server.SendTimeout = 1000;

                    // Check for pending connections
                    if (listener.Pending())
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        RhinoApp.WriteLine("Connected to the MCP Server");
                        
                        // Handle client in a new thread
                        Thread clientThread = new Thread(() => HandleClient(client));
                        clientThread.IsBackground = true;
                        clientThread.Start();
                    }
                    else
                    {
                        // Sleep a bit to reduce CPU usage
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Error in server loop: {ex.Message}");
                    // Once Stop has nulled the listener, the next access throws, and this check
                    // ends the loop instead of sleeping and retrying.
                    if (!IsRunning())
                        break;
                    
                    // Sleep a bit to prevent rapid error flood on continuous errors
                    Thread.Sleep(500);
                }
            }
        }
        
        /// <summary>
        /// Check if server is running
        /// </summary>
        /// <returns>True if the server is running, false otherwise</returns>
        public bool IsRunning()
        {
            lock (lockObject)
            {
                return running;
            }
        }

        /// <summary>
        /// Handle client connection
        /// </summary>
        /// <param name="client">TCP client</param>
        private void HandleClient(TcpClient client)
        {
            NetworkStream stream = null;
            // Each read takes at most 8192 bytes. Larger packets arrive over several reads and are
            // joined in partialData.
            byte[] buffer = new byte[8192]; // Increase buffer size for larger commands
            string partialData = string.Empty;
            
            try
            {
                stream = client.GetStream();
                
                while (IsRunning())
                {
                    try
                    {
                        // Check for available data without blocking
                        if (client.Available > 0 || stream.DataAvailable)
                        {
                            // Data is available, read it
                            RhinoApp.WriteLine("Data available from client");
                            
                            int bytesRead = stream.Read(buffer, 0, buffer.Length);
                            if (bytesRead == 0)
                            {
                                RhinoApp.WriteLine("Client disconnected");
                                break;
                            }

                            // Append the received data to what is still pending
                            string receivedData = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                            partialData += receivedData;
                            
                            try
                            {
                                // Try to decode encrypted packet
                                if (DecryptCommand(partialData, out JObject command))
                                {
                                    // Successfully parsed a complete JSON object
                                    partialData = string.Empty; // Clear buffer
                                    
                                    // Execute command on Rhino UI thread with additional safety
                                    RhinoApp.InvokeOnUiThread(new Action(() => 
                                    {
                                        try 
                                        {
                                            // Keep the client connection alive during command execution
                                            string clientEndpoint = client.Client.RemoteEndPoint?.ToString() ?? "unknown";
                                            RhinoApp.WriteLine($"Received request from {clientEndpoint}");
                                            
                                            JObject response = ExecuteCommand(command);
                                            
                                            // Ensure client is still connected before sending response
                                            string responseJson = JsonConvert.SerializeObject(response);
                                            try
                                            {
                                                byte[] responseBytes = Encoding.UTF8.GetBytes(responseJson);
                                                // Responses are raw JSON with no delimiter or length
                                                // prefix, and each decoded request gets one response
                                                // object.
                                                stream.Write(responseBytes, 0, responseBytes.Length);
                                            }
                                            catch (Exception)
                                            {
                                                RhinoApp.WriteLine("Failed to send response - client disconnected");
                                                // Continue execution, don't throw
                                            }
                                        }
                                        catch (Exception cmdEx)
                                        {
                                            // Log error but don't crash
                                            RhinoApp.WriteLine($"Error executing command: {cmdEx.Message}");
                                            
                                            // Try to send error response to client
                                            try
                                            {
                                                JObject errorObj = new JObject
                                                {
                                                    ["status"] = "error",
                                                    ["message"] = cmdEx.Message
                                                };
                                                string errorResponse = errorObj.ToString();
                                                byte[] errorBytes = Encoding.UTF8.GetBytes(errorResponse);
                                                stream.Write(errorBytes, 0, errorBytes.Length);
                                            }
                                            catch (Exception)
                                            {
                                                // If sending fails, just continue
                                            }
                                        }
                                    }));
                                }
                                else if (client.Client.Poll(1000000, SelectMode.SelectRead))
                                {
                                    // More data is arriving: the packet may be incomplete, keep it and read on
                                    continue;
                                }
                                else
                                {
                                    // If it's not our secure packet, drop it and return an unauthorized error
                                    partialData = string.Empty;
                                    JObject unauthorizedResponse = new JObject
                                    {
                                        ["status"] = "error",
                                        ["message"] = "Unauthorized request: invalid encryption or data format"
                                    };
                                    
                                    try
                                    {
                                        string responseJson = unauthorizedResponse.ToString();
                                        byte[] responseBytes = Encoding.UTF8.GetBytes(responseJson);
                                        stream.Write(responseBytes, 0, responseBytes.Length);
                                    }
                                    catch (Exception)
                                    {
                                        // If sending fails, just continue
                                    }
                                }
                            }
                            catch (JsonException)
                            {
                                // JSON parse error, incomplete data
                                continue;
                            }
                        }
                        else
                        {
                            // No data available, sleep a bit
                            Thread.Sleep(50);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any read or stream error ends this client's loop. The finally below
                        // always closes the socket.
                        RhinoApp.WriteLine($"Error receiving data: {ex.Message}");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error in client handler: {ex.Message}");
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch { }
                
                RhinoApp.WriteLine("Client handler stopped");
            }
        }

        /// <summary>
        /// Execute command for RhinoPilot-Helper based on the command type.
        /// </summary>
        /// <param name="command">Command</param>
        /// <returns>'status' and result or error</returns>
        private JObject ExecuteCommand(JObject command)
        {
            try
            {
                // Extract command type
                string cmdType = command["type"]?.ToString();
                
                // Extract parameters
                JObject parameters = command["params"] as JObject ?? new JObject();
                
                RhinoApp.WriteLine($"Executing command: {cmdType}");
                
                // Process the command
                JObject result = ExecuteCommandInternal(cmdType, parameters);
                
                RhinoApp.WriteLine("Command execution complete");
                
                return result;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error executing command: {ex.Message}");
                
                return new JObject
                {
                    ["status"] = "error",
                    ["message"] = ex.Message,
                    ["errorType"] = ex.GetType().Name
                };
            }
        }

        private JObject ExecuteCommandInternal(string cmdType, JObject parameters)
        {
            // Keys are matched exactly and case-sensitively. Any other type falls through to the
            // "Unknown command type" reply.
            Dictionary<string, Func<JObject, JObject>> handlers = new Dictionary<string, Func<JObject, JObject>>()
            {
                // Commands from rhinopilot (without the "rp_" prefix)
                { "get_document_info", handler.GetDocumentInfo },
                { "create_object", handler.CreateObject },
                { "create_objects", handler.CreateObjects },
                { "modify_object", handler.ModifyObject },
                { "modify_objects", handler.ModifyObjects },
                { "get_object_info", handler.GetObjectInfo },
                { "delete_object", handler.DeleteObject },
                { "select_objects", handler.SelectObjects },
                { "get_selected_objects_info", handler.GetSelectedObjectsInfo },
                { "create_layer", handler.CreateLayer },
                { "delete_layer", handler.DeleteLayer },
                { "get_current_layer", handler.GetCurrentLayer },
                { "set_current_layer", handler.SetCurrentLayer },
                { "get_all_layers", handler.GetAllLayers },
                { "execute_rhinoscript", handler.ExecuteRhinoscript }
            };

            if (handlers.TryGetValue(cmdType, out Func<JObject, JObject> handlerFunc))
            {
                // Get the active document
                RhinoDoc doc = RhinoDoc.ActiveDoc;

                // Begin an undo record
                var undoRecord = doc.BeginUndoRecord("Run MCP command");

                try
                {
                    // Execute the handler function to get the result
                    JObject resultData = handlerFunc(parameters);

                    // Wrap the result in a status "success"
                    return new JObject
                    {
                        ["status"] = "success",
                        ["result"] = resultData
                    };
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Error in handler: {ex.Message}");
                    return new JObject
                    {
                        ["status"] = "error",
                        ["message"] = ex.Message
                    };
                }
                finally
                {
                    doc.EndUndoRecord(undoRecord);
                }
            }
            else
            {
                RhinoApp.WriteLine("Unknown command type received: " + cmdType);
                return new JObject
                {
                    ["status"] = "error",
                    ["message"] = $"Unknown command type: {cmdType}"
                };
            }
        }

        /// <summary>
        /// Get server's actual port
        /// </summary>
        /// <returns>Actual listening port number</returns>
        public int GetPort()
        {
            return port;
        }

        /// <summary>
        /// The timestamp is UTC Unix milliseconds. A message is accepted from 60 s ahead of the
        /// local clock up to just under maxAgeInSeconds old. With now = 1,000,000 and the default
        /// 120 s, accepted values run from 880,001 to 1,060,000.
        /// </summary>
        private bool IsTimestampValid(long timestamp, int maxAgeInSeconds = 120) // Default 2 minutes max age
        {
            // Get current UTC time in milliseconds
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long difference = now - timestamp;

            RhinoApp.WriteLine($"Timestamp validation: received={timestamp}, now={now}, diff={difference}ms");

            // Allow timestamps slightly in the future (e.g., 60s clock skew)
            // and ensure the message is not too old.
            // maxAgeInSeconds * 1000 converts seconds to milliseconds
            return difference >= -60000 && difference < (maxAgeInSeconds * 1000);
        }

        // Recursively process all numbers in the JObject
        private void ProcessJTokenNumbers(JToken token)
        {
            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            {
                double d = token.Value<double>();
                
                // Check if this is an integer
                if (Math.Abs(d - Math.Round(d)) < double.Epsilon)
                {
                    // Prevent overflow by checking the value range
                    if (d >= long.MinValue && d <= long.MaxValue)
                    {
                        // Safe to convert to long
                        ((JValue)token).Value = (long)d;
                    }
                    else
                    {
                        // For extremely large values, keep as double
                        ((JValue)token).Value = d;
                    }
                }
                else
                {
                    // This is a float - format exactly like JavaScript would
                    string jsStyleFormat = FormatNumberLikeJavaScript(d);
                    
                    // Convert the formatted string back to a double
                    CultureInfo ci = CultureInfo.InvariantCulture;
                    double jsStyleNumber;
                    if (double.TryParse(jsStyleFormat, NumberStyles.Any, ci, out jsStyleNumber))
                    {
                        ((JValue)token).Value = jsStyleNumber;
                    }
                    else
                    {
                        // If parsing fails, keep the original
                        ((JValue)token).Value = d;
                    }
                }
            }
            else if (token.Type == JTokenType.Object)
            {
                foreach (JToken property in token)
                {
                    JProperty prop = (JProperty)property;
                    ProcessJTokenNumbers(prop.Value);
                }
            }
            else if (token.Type == JTokenType.Array)
            {
                foreach (var item in (JArray)token)
                {
                    ProcessJTokenNumbers(item);
                }
            }
        }
        
        // Helper method to format numbers like JavaScript
        private string FormatNumberLikeJavaScript(double value)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            
            // Handle special cases
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "null"; // JSON doesn't support NaN or Infinity
                
            if (value == 0)
                return "0";
                
            // Check if it's an integer value
            if (Math.Floor(value) == value)
            {
                return ((long)value).ToString(ci);
            }
            
            // Handle decimal places - default to 15 significant digits (JS standard)
            string formattedValue = value.ToString("G15", ci);
            
            RhinoApp.WriteLine(string.Format("C# formatted {0} as {1}", value, formattedValue));
            return formattedValue;
        }

        /// <summary>
        /// Decrypts the command using triple encoding (AES + XOR + Base64)
        /// </summary>
        /// <param name="encryptedData">Encrypted data in base64 format</param>
        /// <param name="command">Decrypted command as JObject</param>
        /// <returns>True if decryption was successful</returns>
        private bool DecryptCommand(string encryptedData, out JObject command)
        {
            command = null;
            
            try
            {
                // Decode base64 string to bytes
                byte[] scrambledBytes = Convert.FromBase64String(encryptedData);
                string scrambled = Encoding.UTF8.GetString(scrambledBytes);
                
                // Layer 1: Unscramble with XOR to reveal the AES payload
                string encryptedBase64 = UnscrambleString(scrambled);
                
                // Layer 2: Decrypt the AES data
                string decrypted = DecryptAes(encryptedBase64);
                
                // Parse the JSON data
                JObject decryptedJObj = JObject.Parse(decrypted);
                
                // Validate the structure
                if (decryptedJObj.TryGetValue("data", out JToken dataToken) && 
                    decryptedJObj.TryGetValue("timestamp", out JToken timestampToken))
                {
                    // Check the timestamp for replay protection
                    long timestamp = timestampToken.Value<long>();
                    if (!IsTimestampValid(timestamp))
                    {
                        RhinoApp.WriteLine("Timestamp validation failed - possible replay attack");
                        return false;
                    }
                    
                    // Get the command data
                    command = dataToken.ToObject<JObject>();
                    return true;
                }
                else
                {
                    RhinoApp.WriteLine("Invalid encrypted data structure - missing data or timestamp");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a packet that is still partial, ends here as false.
                // HandleClient then decides whether to wait for more data or reject.
                RhinoApp.WriteLine($"Decryption error: {ex.Message}");
                RhinoApp.WriteLine($"Stack trace: {ex.StackTrace}");
                return false;
            }
        }
        
        /// <summary>
        /// Unscrambles a string that was scrambled with XOR (symmetric operation)
        /// </summary>
        /// <param name="input">Scrambled string</param>
        /// <returns>Unscrambled string</returns>
        private string UnscrambleString(string input)
        {
            char[] chars = new char[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                // XOR with the same key to descramble (XOR is its own inverse)
                chars[i] = (char)(input[i] ^ XOR_KEY[i % XOR_KEY.Length]);
            }
            return new string(chars);
        }

        /// <summary>
        /// Performs AES-256 decryption on a base64-encoded string
        /// </summary>
        /// <param name="encryptedBase64">Base64 encoded encrypted data</param>
        /// <returns>Decrypted string</returns>
        private string DecryptAes(string encryptedBase64)
        {
            try
            {
                // Match the parameter order and names with the client-side
                byte[] key = StringToByteArray(ENCRYPTION_KEY);
                byte[] iv = Encoding.UTF8.GetBytes(ENCRYPTION_IV);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    // Mode and padding must match the client. A wrong key or corrupted data
                    // normally fails at the padding check with a CryptographicException.
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    // Convert base64 string to encrypted bytes
                    byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);

                    // Decrypt the data
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"AES decryption error: {ex.Message}");
                RhinoApp.WriteLine($"Stack trace: {ex.StackTrace}");
                // The rethrow lets DecryptCommand's catch turn the failure into false.
                throw;
            }
        }
        
        /// <summary>
        /// Converts a hex string to a byte array
        /// </summary>
        /// <param name="hex">Hex string to convert</param>
        /// <returns>Byte array</returns>
        private byte[] StringToByteArray(string hex)
        {
            try
            {
                int NumberChars = hex.Length;
                // An odd length throws here. Each pair is then parsed in base 16, for example "3f"
                // becomes 63, and a non-hex pair throws a FormatException.
                if (NumberChars % 2 != 0)
                {
                    throw new ArgumentException("Hex string must have an even length");
                }
                
                byte[] bytes = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error converting hex string to byte array: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Starts, stops and reports on the PilotHelper server.
    /// </summary>
    public class RhinoPilotHelperServerController
    {
        private RhinoPilotHelperServer server = null;
        private DateTime serverStartTime;

        /// <summary>
        /// Start the PilotHelper server
        /// </summary>
        public void StartServer()
        {
            if (server == null)
            {
                // Create server on the local host and default port
                server = new RhinoPilotHelperServer("127.0.0.1", 1999);
            }
            
            server.Start();
            // This is recorded on every call, including one made while the server was already
            // running or one where the bind failed.
            serverStartTime = DateTime.Now;
        }

        /// <summary>
        /// Stop the PilotHelper server
        /// </summary>
        public void StopServer()
        {
            if (server != null)
            {
                server.Stop();
                // Dropping the object means the next StartServer builds a new server with a new
                // listener and handler.
                server = null;
            }
        }

        /// <summary>
        /// Check if the server is running
        /// </summary>
        /// <returns>True if the server is running</returns>
        public bool IsServerRunning()
        {
            return server != null && server.IsRunning();
        }

        /// <summary>
        /// Get server information
        /// </summary>
        /// <returns>Server information object</returns>
        public ServerInfo GetServerInfo()
        {
            // This is null only before the first start or after a stop. A failed start leaves a
            // server object whose IsRunning is false.
            if (server == null)
                return null;
                
            return new ServerInfo
            {
                Port = server.GetPort(),
                StartTime = serverStartTime,
                IsRunning = server.IsRunning()
            };
        }
        
        /// <summary>
        /// Get the underlying server instance
        /// </summary>
        public RhinoPilotHelperServer Server 
        {
            get { return server; }
        }
    }

    /// <summary>
    /// Server information
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// These values are copied when GetServerInfo is called and do not update afterwards.
        /// </summary>
        public int Port { get; set; }
        public DateTime StartTime { get; set; }
        public bool IsRunning { get; set; }
    }
}
