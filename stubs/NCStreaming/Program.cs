// Stand-in for the streaming tool, which cannot be had here. It serves the tool's local WebSocket
// endpoint on ws://[::1]:PORT/, holds the tool's state and answers each request the way the
// client reads it, without streaming anything. Start it as
//     NCStreaming [--port N] [--user NAME] [--webcam ID]... [--mic ID=NAME]...
// It serves through ASP.NET Core's Kestrel: websocket-sharp's server calls Delegate.BeginInvoke,
// which .NET does not support, when a request arrives while it still opens the connection.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using NcStreamer.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NCStreaming
{
    public static class Program
    {
        #region variable
        private static readonly ManualResetEvent _Exited = new ManualResetEvent(false);
        private static readonly object _Lock = new object();

        private static string _User;
        private static readonly List<string> _Webcams = new List<string>();
        private static readonly List<KeyValuePair<string, string>> _Mics = new List<KeyValuePair<string, string>>();

        private static bool _OnAir;
        private static string _Title = "";
        private static int _Broadcasts;
        private static string _Quality;
        private static string _StreamingUrl;
        private static string _WebcamId;
        private static string _WebcamSize;
        private static string _WebcamPosition;
        private static string _ChromaKeyColor;
        private static string _ChromaKeySimilarity;
        private static string _MicId;
        private static string _MicVolume;
        #endregion variable

        public static int Main(string[] args)
        {
            int port = 9002;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--user":
                        _User = args[i + 1];
                        break;
                    case "--webcam":
                        _Webcams.Add(args[i + 1]);
                        break;
                    case "--mic":
                        string[] mic = args[i + 1].Split(new[] { '=' }, 2);
                        _Mics.Add(new KeyValuePair<string, string>(mic[0], mic.Length > 1 ? mic[1] : mic[0]));
                        break;
                    default:
                        Console.Error.WriteLine("usage: NCStreaming [--port N] [--user NAME] [--webcam ID]... [--mic ID=NAME]...");
                        return 2;
                }
            }

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.IPv6Loopback, port));
            WebApplication server = builder.Build();
            server.UseWebSockets();
            server.Run(Serve);
            server.StartAsync().Wait();
            Console.WriteLine("listening on ws://[::1]:{0}/", port);

            _Exited.WaitOne();
            server.StopAsync().Wait();
            Console.WriteLine("exited");
            return 0;
        }

        private static async Task Serve(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
            {
                await new Session(socket).Run();
            }
        }

        /// <summary>
        /// One client connection. Each text message is one request whose values are all text.
        /// </summary>
        private class Session
        {
            private readonly WebSocket _Socket;
            /// <summary>
            /// What the request being answered sends back, in order, and whether it asks the tool
            /// to exit.
            /// </summary>
            private readonly List<string> _Replies = new List<string>();
            private bool _Exit;

            public Session(WebSocket socket)
            {
                _Socket = socket;
            }

            /// <summary>
            /// Answers each message until the client closes the connection or asks the tool to exit.
            /// </summary>
            public async Task Run()
            {
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (_Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await _Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await _Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                        message.SetLength(0);
                        foreach (string reply in _Replies)
                        {
                            Console.WriteLine("sent: {0}", reply);
                            await _Socket.SendAsync(Encoding.UTF8.GetBytes(reply), WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                        _Replies.Clear();
                        if (_Exit)
                        {
                            // The client drops a reply whose connection closes as it arrives, so
                            // the tool closes a moment after it.
                            await Task.Delay(200);
                            await _Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "exit", CancellationToken.None);
                            _Exited.Set();
                        }
                    }
                }
            }

            private void OnMessage(string data)
            {
                Console.WriteLine("received: {0}", data);
                JObject request = JObject.Parse(data);
                var type = (MessageType)int.Parse((string)request["type"]);
                lock (_Lock)
                {
                    Answer(type, request);
                }
            }

            private void Answer(MessageType type, JObject request)
            {
                string error = null;
                switch (type)
                {
                    case MessageType.StreamingStatusRequest:
                        Reply(MessageType.StreamingStatusResponse, new Dictionary<string, object>
                        {
                            { "status", _OnAir ? "onAir" : "standby" }, { "sourceTitle", _Title },
                            { "userName", _User }, { "quality", _Quality }
                        });
                        return;
                    case MessageType.StreamingStartRequest:
                        string title = (string)request["title"];
                        error = _User == null ? "no user"
                            : _OnAir ? "not standby: self"
                            : string.IsNullOrEmpty(title) ? "unknown title" : null;
                        if (error == null)
                        {
                            _OnAir = true;
                            _Title = title;
                            _Broadcasts++;
                        }
                        Reply(MessageType.StreamingStartResponse, error);
                        if (error == null)
                        {
                            Reply(MessageType.StreamingStartEvent, new Dictionary<string, object>
                            {
                                { "source", _Title }, { "userPage", _User },
                                { "mic", _Mics.Where(m => m.Key == _MicId).Select(m => m.Value).FirstOrDefault() },
                                { "streamUrl", _StreamingUrl }, { "id", _Broadcasts.ToString() }
                            });
                        }
                        return;
                    case MessageType.StreamingStopRequest:
                        error = !_OnAir ? "not onAir"
                            : (string)request["title"] != _Title ? "title mismatch" : null;
                        if (error == null)
                        {
                            _OnAir = false;
                        }
                        Reply(MessageType.StreamingStopResponse, error);
                        if (error == null)
                        {
                            Reply(MessageType.StreamingStopEvent, new Dictionary<string, object> { { "source", _Title } });
                            _Title = "";
                        }
                        return;
                    case MessageType.SettingsQualityUpdateRequest:
                        _Quality = (string)request["quality"];
                        break;
                    case MessageType.SettingsWebcamSearchRequest:
                        Reply(MessageType.SettingsWebcamSearchResponse, new Dictionary<string, object>
                        {
                            { "webcamList", _Webcams.Select(id => new { id }) }
                        });
                        return;
                    case MessageType.SettingsWebcamOnRequest:
                        if (!_Webcams.Contains((string)request["device_id"]))
                        {
                            error = "unknown device";
                            break;
                        }
                        if (!AreNumbers(request, "normal_width", "normal_height", "normal_x", "normal_y"))
                        {
                            error = "bad value";
                            break;
                        }
                        _WebcamId = (string)request["device_id"];
                        _WebcamSize = request["normal_width"] + "x" + request["normal_height"];
                        _WebcamPosition = request["normal_x"] + "," + request["normal_y"];
                        break;
                    case MessageType.SettingsWebcamOffRequest:
                        _WebcamId = null;
                        break;
                    case MessageType.SettingsWebcamSizeRequest:
                        if (!AreNumbers(request, "normal_width", "normal_height"))
                        {
                            error = "bad value";
                            break;
                        }
                        _WebcamSize = request["normal_width"] + "x" + request["normal_height"];
                        break;
                    case MessageType.SettingsWebcamPositionRequest:
                        if (!AreNumbers(request, "normal_x", "normal_y"))
                        {
                            error = "bad value";
                            break;
                        }
                        _WebcamPosition = request["normal_x"] + "," + request["normal_y"];
                        break;
                    case MessageType.SettingsChromaKeyOnRequest:
                        _ChromaKeyColor = (string)request["color"];
                        _ChromaKeySimilarity = (string)request["similarity"];
                        break;
                    case MessageType.SettingsChromaKeyOffRequest:
                        _ChromaKeyColor = null;
                        break;
                    case MessageType.SettingsChromaKeyColorRequest:
                        _ChromaKeyColor = (string)request["color"];
                        break;
                    case MessageType.SettingsChromaKeySimilarityRequest:
                        _ChromaKeySimilarity = (string)request["similarity"];
                        break;
                    case MessageType.SettingsMicSearchRequest:
                        Reply(MessageType.SettingsMicSearchResponse, new Dictionary<string, object>
                        {
                            { "micList", _Mics.Select(m => new { id = m.Key, name = m.Value }) }
                        });
                        return;
                    case MessageType.SettingsMicOnRequest:
                        if (!_Mics.Any(m => m.Key == (string)request["device_id"]))
                        {
                            error = "unknown device";
                            break;
                        }
                        if (!AreNumbers(request, "volume"))
                        {
                            error = "bad value";
                            break;
                        }
                        _MicId = (string)request["device_id"];
                        _MicVolume = (string)request["volume"];
                        break;
                    case MessageType.SettingsMicOffRequest:
                        _MicId = null;
                        break;
                    case MessageType.StreamingUrlRequest:
                        _StreamingUrl = (string)request["streaming_url"];
                        break;
                    case MessageType.NcStreamerExitRequest:
                        Reply(MessageType.NcStreamerExitResponse, error);
                        _Exit = true;
                        return;
                    default:
                        Console.WriteLine("unknown type: {0}", (int)type);
                        return;
                }
                // Settings requests are answered with their own number plus one.
                Reply(type + 1, error);
            }

            /// <summary>
            /// Whether each of the fields is a number written with a decimal point, as the tool reads it.
            /// </summary>
            private static bool AreNumbers(JObject request, params string[] names)
            {
                return names.All(name => float.TryParse((string)request[name], NumberStyles.Float, CultureInfo.InvariantCulture, out _));
            }

            private void Reply(MessageType type, string error)
            {
                Reply(type, new Dictionary<string, object> { { "error", error } });
            }

            /// <summary>
            /// Queues "type" as a number with the given fields, leaving out those that are null.
            /// </summary>
            private void Reply(MessageType type, Dictionary<string, object> fields)
            {
                var message = new JObject { { "type", (int)type } };
                foreach (KeyValuePair<string, object> field in fields.Where(f => f.Value != null))
                {
                    message[field.Key] = JToken.FromObject(field.Value);
                }
                _Replies.Add(message.ToString(Formatting.None));
            }
        }
    }
}
