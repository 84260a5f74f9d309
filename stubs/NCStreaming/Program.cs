// Stand-in for the streaming tool, which cannot be had here. It serves the tool's local WebSocket
// endpoint on ws://[::1]:PORT/, holds the tool's state and answers each request the way the
// client reads it, without streaming anything. Start it as
//     NCStreaming [--port N] [--user NAME] [--webcam ID]... [--mic ID=NAME]...
using NcStreamer.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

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

            var server = new WebSocketServer(IPAddress.IPv6Loopback, port);
            server.AddWebSocketService<Session>("/");
            server.Start();
            Console.WriteLine("listening on ws://[::1]:{0}/", port);

            // The client drops a reply whose connection closes as it arrives, so the tool closes
            // a moment after its exit reply.
            _Exited.WaitOne();
            Thread.Sleep(200);
            server.Stop();
            Console.WriteLine("exited");
            return 0;
        }

        /// <summary>
        /// One client connection. Each text message is one request whose values are all text.
        /// </summary>
        private class Session : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                Console.WriteLine("received: {0}", e.Data);
                JObject request = JObject.Parse(e.Data);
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
                            { "status", _OnAir ? "onAir" : "standby" }, { "sourceTitle", _OnAir ? _Title : "" },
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
                        _WebcamId = (string)request["device_id"];
                        _WebcamSize = request["normal_width"] + "x" + request["normal_height"];
                        _WebcamPosition = request["normal_x"] + "," + request["normal_y"];
                        break;
                    case MessageType.SettingsWebcamOffRequest:
                        _WebcamId = null;
                        break;
                    case MessageType.SettingsWebcamSizeRequest:
                        _WebcamSize = request["normal_width"] + "x" + request["normal_height"];
                        break;
                    case MessageType.SettingsWebcamPositionRequest:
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
                        _Exited.Set();
                        return;
                    default:
                        Console.WriteLine("unknown type: {0}", (int)type);
                        return;
                }
                // Settings requests are answered with their own number plus one.
                Reply(type + 1, error);
            }

            private void Reply(MessageType type, string error)
            {
                Reply(type, new Dictionary<string, object> { { "error", error } });
            }

            /// <summary>
            /// Sends "type" as a number with the given fields, leaving out those that are null.
            /// </summary>
            private void Reply(MessageType type, Dictionary<string, object> fields)
            {
                var message = new JObject { { "type", (int)type } };
                foreach (KeyValuePair<string, object> field in fields.Where(f => f.Value != null))
                {
                    message[field.Key] = JToken.FromObject(field.Value);
                }
                string text = message.ToString(Formatting.None);
                Console.WriteLine("sent: {0}", text);
                Send(text);
            }
        }
    }
}
