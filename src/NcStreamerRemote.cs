/*
 * Runs a single WebSocket client to a local streaming process on the IPv6 loopback address, sends
 * JSON requests and turns JSON replies into events. SetUp must create the one instance first; Get
 * returns it, and Connect registers the socket callbacks before opening the connection. Each
 * Request method sends one message only when no earlier request is waiting, and the busy flag is
 * set on send. The flag is cleared again by any incoming text message, a close or a socket error.
 * Replies are decoded into one shared shape and dispatched on their type code to a success event
 * or to OnError with a category and code.
 */
using NCLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using WebSocketSharp;
using Logger = NCLog.Logger;

namespace NcStreamer.Remote
{
    /// <summary>
    /// A process-wide single instance; its constructors are private, so callers go through SetUp
    /// and Get.
    /// </summary>
    public class NcStreamerRemote
    {
#region variable
        /// <summary>
        /// Stays null until SetUp runs; a second SetUp throws instead of replacing it.
        /// </summary>
        private static NcStreamerRemote _Instance = null;

        private WebSocket _WebSocket;
        /// <summary>
        /// Allows one outstanding request: it is set true just before each send and set false in
        /// the close, error and message callbacks.
        /// </summary>
        private bool _IsBusy;
        /// <summary>
        /// Text passed to OnError, with category Misc and code 0, when a request is refused because
        /// the flag is still set.
        /// </summary>
        private const string _BusyMessage = "your previous request is not responded yet";
#endregion variable

#region delegate
        public delegate void VoidArgDelegate();
        public delegate void StringArgArgDelegate(string source);
        public delegate void NcErrorArgDelegate(ErrorCategory category, int errorCode, string errorMessage);
        /// <summary>
        /// Parameter order matches the argument order used when StreamingStartEvent is dispatched,
        /// from Source through AccessToken.
        /// </summary>
        public delegate void NcStartArgDelegate(
            string sourceTitle,
            string userPage,
            string privacy,
            string description,
            string mic,
            string serviceProvider,
            string streamUrl,
            string postUrl,
            string id,
            string videoId,
            string accessToken);
        /// <summary>
        /// On dispatch, the second argument receives the reply's SourceTitle field, not its Source
        /// field.
        /// </summary>
        public delegate void NcStatusArgDelegate(string status, string source, string userName, string quality);
        public delegate void NcWebcamArgDelegate(List<WebcamDevice> devices);
        public delegate void BoolArgDelegate(bool success);
        public delegate void MicSearchArgDelegate(List<MicDevice> mic_devices);
#endregion delegate

#region public_event
        public event VoidArgDelegate OnConnect;
        public event VoidArgDelegate OnDisconnect;
        public event NcErrorArgDelegate OnError;

        public event NcStartArgDelegate OnStartEvent;
        public event StringArgArgDelegate OnStopEvent;

        public event NcStatusArgDelegate OnStatusResponse;
        public event BoolArgDelegate OnStartResponse;
        public event BoolArgDelegate OnStopResponse;

        public event BoolArgDelegate OnQualityUpdateResponse;

        public event NcWebcamArgDelegate OnWebcamSearchResponse;
        public event VoidArgDelegate OnWebcamOnResponse;
        public event VoidArgDelegate OnWebcamOffResponse;
        public event VoidArgDelegate OnWebcamSizeResponse;
        public event VoidArgDelegate OnWebcamPositionResponse;

        public event VoidArgDelegate OnChromaKeyOnResponse;
        public event VoidArgDelegate OnChromaKeyOffResponse;
        public event VoidArgDelegate OnChromaKeyColorResponse;
        public event VoidArgDelegate OnChromaKeySimilarityResponse;

        public event MicSearchArgDelegate OnMicSearchResponse;
        public event VoidArgDelegate OnMicOnResponse;
        public event VoidArgDelegate OnMicOffResponse;

        public event VoidArgDelegate OnExitResponse;

        public event VoidArgDelegate OnStreamingUrlResponse;
        #endregion public_event

        /// <summary>
        /// Common shape that every incoming JSON message is deserialized into; fields absent from a
        /// message stay null, or 0 for Type, which is MessageType.Undefined.
        /// </summary>
        private class ResponseArgs
        {
            /// <summary>
            /// Newtonsoft matches JSON names to these properties without regard to case, so a JSON
            /// "type" field fills this property; a value with no matching case ends in the default
            /// branch.
            /// </summary>
            public MessageType Type { get; set; }
            /// <summary>
            /// Null or empty means success for every reply that checks it; otherwise it holds the
            /// server's text, which is compared exactly against the known start and stop errors.
            /// </summary>
            public string Error { get; set; }

            public string Status { get; set; }
            public string SourceTitle { get; set; }
            public string UserName { get; set; }
            public string Quality { get; set; }

            /// <summary>
            /// Filled by start and stop events, whereas status replies carry SourceTitle.
            /// </summary>
            public string Source { get; set; }
            public string UserPage { get; set; }
            public string Privacy { get; set; }
            public string Description { get; set; }
            public string Mic { get; set; }
            public string ServiceProvider { get; set; }
            public string StreamUrl { get; set; }
            public string PostUrl { get; set; }
            public string Id { get; set; }
            public string VideoId { get; set; }
            public string AccessToken { get; set; }

            /// <summary>
            /// Handed as-is to OnWebcamSearchResponse; it stays null if the reply has no such
            /// field.
            /// </summary>
            public List<WebcamDevice> WebcamList { get; set; }

            public List<MicDevice> MicList { get; set; }
        }

        public class WebcamDevice
        {
            public string Id { get; set; }
        }

        public class MicDevice
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

#region instance_setup
        /// <summary>
        /// Win32 lookup of a top-level window by class and title; it returns 0 when nothing
        /// matches, which is why it is declared as int here.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Must be called exactly once before Get or Connect are useful; the port becomes part of
        /// the socket URL, and the socket is created here but not opened.
        /// </summary>
        public static void SetUp(ushort remotePort)
        {
            if (_Instance != null)
            {
                throw new Exception("instance already exists!");
            }

            Logger.Instance.Info("SetUp called");

            _Instance = new NcStreamerRemote(remotePort);
        }

        public static void SetUpDefault()
        {
            SetUp(9002);
        }

        /// <summary>
        /// Not called anywhere in this class; only the port constructor below creates an instance.
        /// </summary>
        private NcStreamerRemote()
        {
        }

        /// <summary>
        /// Returns null until SetUp has run.
        /// </summary>
        public static NcStreamerRemote Get()
        {
            return _Instance;
        }

        private NcStreamerRemote(ushort remotePort)
        {
            string url = string.Format("ws://[::1]:{0}", remotePort);
            _WebSocket = new WebSocket(url);
            _IsBusy = false;
        }

        /// <summary>
        /// Passing null as the class name makes FindWindow match on the title alone, so any
        /// top-level window titled "NCStreaming" counts as running.
        /// </summary>
        public static bool ExistsStreamer()
        {
            int hwnd = FindWindow(null, "NCStreaming");
            return hwnd != 0;
        }
        #endregion instance_setup

        #region public_function
        /// <summary>
        /// Registers all four socket callbacks and then opens the connection. Reconnect relies on
        /// these callbacks being in place, so Connect has to run before it. Each event is invoked
        /// directly, so the caller should subscribe before connecting.
        /// </summary>
        public void Connect()
        {
            if (_Instance == null)
            {
                throw new Exception("streamer remote instance is null!");
            }
            Logger.Instance.Info("Connect called");


            // Runs once the handshake succeeds and passes nothing from the socket on to OnConnect.
            _WebSocket.OnOpen += (sender, e) =>
            {
                Logger.Instance.Info("WebSocket Callback - OnOpen");
                OnConnect();
            };

            // Clearing the flag lets new requests go out after a dropped connection, since no
            // reply to a pending request will arrive.
            _WebSocket.OnClose += (sender, e) =>
            {
                _IsBusy = false;
                Logger.Instance.Info(string.Format("WebSocket Callback - OnClose : Reason : {0} : Code : {1}",
                    e.Reason, e.Code.ToString()));
                OnDisconnect();
            };

            // Socket errors are reported as Misc with code 0 and carry the library's message, so
            // they look like the server-side Misc errors below.
            _WebSocket.OnError += (sender, e) =>
            {
                _IsBusy = false;
                Logger.Instance.Info(string.Format("WebSocket Callback - OnError : Message : {0}", e.Message));
                OnError(ErrorCategory.Misc, 0, e.Message);
            };

            // Every reply and event passes through here, and dispatch depends only on the decoded
            // Type.
            _WebSocket.OnMessage += (sender, e) =>
            {
                // Cleared before the type is known, so an unsolicited start or stop event also
                // frees the flag, as a reply does.
                _IsBusy = false;

                // A binary frame throws inside the callback before it is logged or dispatched.
                if (!e.IsText)
                {
                    throw new Exception("websocket response is not text!");
                }

                Logger.Instance.Info(string.Format("WebSocket Callback - OnMessage : Data : {0}", e.Data));


                // The whole text is parsed into ResponseArgs, and only the fields that belong to
                // the decoded type are read below.
                ResponseArgs response = JsonConvert.DeserializeObject<ResponseArgs>(e.Data);
                MessageType type = response.Type;
                string error = response.Error;

                switch (type)
                {
                    // Status replies have no error check; all four fields are forwarded, and any
                    // of them may be null.
                    case MessageType.StreamingStatusResponse:
                        OnStatusResponse(response.Status, response.SourceTitle, response.UserName, response.Quality);
                        break;
                    case MessageType.StreamingStartResponse:

                        // The WebSocketSharp string extension treats null as empty, so a reply
                        // with no error field counts as success.
                        if (error.IsNullOrEmpty())
                        {
                            OnStartResponse(true);
                            break;
                        }

                        // A failure is reported twice: first as false, then, for a known text,
                        // through OnError with category Start. For example, "no user" gives
                        // OnError(Start, 101, "no user").
                        OnStartResponse(false);

                        switch (error)
                        {
                            case "no user":
                                OnError(ErrorCategory.Start, (int)Start.NoUser, error);
                                break;
                            case "not standby: self":
                                OnError(ErrorCategory.Start, (int)Start.NotStandbySelf, error);
                                break;
                            case "not standby: other":
                                OnError(ErrorCategory.Start, (int)Start.NotStandbyOther, error);
                                break;
                            case "unknown title":
                                OnError(ErrorCategory.Start, (int)Start.UnknownTitle, error);
                                break;
                            case "mePage select empty":
                                OnError(ErrorCategory.Start, (int)Start.MePageSelectEmpty, error);
                                break;
                            case "privacy select empty":
                                OnError(ErrorCategory.Start, (int)Start.PrivacySelectEmpty, error);
                                break;
                            case "ownPage select empty":
                                OnError(ErrorCategory.Start, (int)Start.OwnPageSelectEmpty, error);
                                break;
                            case "obs internal":
                                OnError(ErrorCategory.Start, (int)Start.ObsInternal, error);
                                break;
                            case "StreamingService[Facebook Live]":
                                OnError(ErrorCategory.Start, (int)Start.StreamingServiceFacebookLive, error);
                                break;
                        }
                        // ignore unknown error
                        break;
                    // Same two-step pattern as the start reply: "not onAir" gives
                    // OnStopResponse(false) and then OnError(Stop, 101, "not onAir").
                    case MessageType.StreamingStopResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnStopResponse(true);
                            break;
                        }

                        OnStopResponse(false);
                        switch (error)
                        {
                            case "not onAir":
                                OnError(ErrorCategory.Stop, (int)Stop.NotOnAir, error);
                                break;
                            case "title mismatch":
                                OnError(ErrorCategory.Stop, (int)Stop.TitleMismatch, error);
                                break;
                        }
                        // ignore unknown error
                        break;
                    // From here on the settings replies share one pattern: the success event fires
                    // only when there is no error, and a failure goes only to OnError as Misc with
                    // code 0, with no false result.
                    case MessageType.SettingsQualityUpdateResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnQualityUpdateResponse(true);
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    // On success, the decoded webcam list is passed through unchanged.
                    case MessageType.SettingsWebcamSearchResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnWebcamSearchResponse(response.WebcamList);
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsWebcamOnResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnWebcamOnResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsWebcamOffResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnWebcamOffResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsWebcamSizeResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnWebcamSizeResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsWebcamPositionResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnWebcamPositionResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsChromaKeyOnResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnChromaKeyOnResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsChromaKeyOffResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnChromaKeyOffResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsChromaKeyColorResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnChromaKeyColorResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsChromaKeySimilarityResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnChromaKeySimilarityResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    // On success, the decoded microphone list is passed through unchanged, in the
                    // same way as the webcam search.
                    case MessageType.SettingsMicSearchResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnMicSearchResponse(response.MicList);
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsMicOnResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnMicOnResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    case MessageType.SettingsMicOffResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnMicOffResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    // Unlike the other replies, OnExitResponse fires before the error check, so it
                    // is raised on success and on failure alike; a failure then also raises
                    // OnError.
                    case MessageType.NcStreamerExitResponse:
                        OnExitResponse();

                        if (error.IsNullOrEmpty())
                        {
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    // Events are pushed by the server rather than requested, and they are
                    // forwarded without an error check.
                    case MessageType.StreamingStartEvent:
                        OnStartEvent(
                            response.Source,
                            response.UserPage,
                            response.Privacy,
                            response.Description,
                            response.Mic,
                            response.ServiceProvider,
                            response.StreamUrl,
                            response.PostUrl,
                            response.Id,
                            response.VideoId,
                            response.AccessToken
                            );
                        break;
                    // Only Source is taken from the stop event.
                    case MessageType.StreamingStopEvent:
                        OnStopEvent(response.Source);
                        break;
                    // Replies to RequestStreamingUrl.
                    case MessageType.StreamingUrlResponse:
                        if (error.IsNullOrEmpty())
                        {
                            OnStreamingUrlResponse();
                            break;
                        }

                        OnError(ErrorCategory.Misc, 0, error);
                        break;
                    // Undefined, request codes echoed back and any unlisted code are dropped
                    // without an event, but they have still cleared the busy flag.
                    default:
                        break;
                }
            };

            // WebSocketSharp's Connect blocks until the handshake succeeds or fails, so OnConnect
            // or OnError may fire before this method returns.
            _WebSocket.Connect();
        }

        /// <summary>
        /// Reopens the same socket object with the callbacks that Connect registered; no handlers
        /// are added here.
        /// </summary>
        public void Reconnect()
        {
            Logger.Instance.Info("Reconnect called");
            _WebSocket.Connect();
        }

        /// <summary>
        /// Exposes the library's ready state so callers can tell whether to call Reconnect before
        /// sending.
        /// </summary>
        public WebSocketState GetState()
        {
            return _WebSocket.ReadyState;
        }

        /// <summary>
        /// Template for every request below: refuse with the busy message if a request is pending,
        /// set the flag, then send a flat JSON object whose values are all strings. Here the object
        /// is {"type":"101"}.
        /// </summary>
        public void RequestStatus()
        {
            Logger.Instance.Info("RequestStatus called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.StreamingStatusRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// The title is sent unchanged; for example, "demo" gives {"type":"201","title":"demo"}.
        /// </summary>
        public void RequestStart(string title)
        {
            Logger.Instance.Info("RequestStart called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.StreamingStartRequest).ToString() }, { "title", title }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Sends the title like a start request, under code 211.
        /// </summary>
        public void RequestStop(string title)
        {
            Logger.Instance.Info("RequestStop called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.StreamingStopRequest).ToString() }, { "title", title }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// The quality string is sent unchanged under the key "quality".
        /// </summary>
        public void RequestQualityUpdate(string quality)
        {
            Logger.Instance.Info("RequestQualityUpdate called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsQualityUpdateRequest).ToString() }, { "quality", quality }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Carries only the type code; the list arrives through OnWebcamSearchResponse.
        /// </summary>
        public void RequestWebcamSearch()
        {
            Logger.Instance.Info("RequestWebcamSearch called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsWebcamSearchRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Floats are written with InvariantCulture so the decimal point is always a dot. For
        /// example, a width of 0.25 and x of 0.5 give "normal_width":"0.25" and "normal_x":"0.5"
        /// even in locales that use a comma.
        /// </summary>
        public void RequestWebcamOn(string deviceId, float normalWidth, float normalHeight, float normalX, float normalY)
        {
            Logger.Instance.Info("RequestWebcamOn called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsWebcamOnRequest).ToString() }, { "device_id", deviceId },
                { "normal_width", normalWidth.ToString(CultureInfo.InvariantCulture) }, { "normal_height", normalHeight.ToString(CultureInfo.InvariantCulture) },
                { "normal_x", normalX.ToString(CultureInfo.InvariantCulture) }, { "normal_y", normalY.ToString(CultureInfo.InvariantCulture) }
            });
            _WebSocket.Send(value);
        }


        /// <summary>
        /// Carries only the type code 521.
        /// </summary>
        public void RequestWebcamOff()
        {
            Logger.Instance.Info("RequestWebcamOff called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsWebcamOffRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Sends only the two size values, formatted the same way as in RequestWebcamOn.
        /// </summary>
        public void RequestWebcamSize(float normalWidth, float normalHeight)
        {
            Logger.Instance.Info("RequestWebcamSize called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsWebcamSizeRequest).ToString() },
                { "normal_width", normalWidth.ToString(CultureInfo.InvariantCulture) }, { "normal_height", normalHeight.ToString(CultureInfo.InvariantCulture) },
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Sends only the two position values, formatted the same way as in RequestWebcamOn.
        /// </summary>
        public void RequestWebcamPosition(float normalX, float normalY)
        {
            Logger.Instance.Info("RequestWebcamPosition called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsWebcamPositionRequest).ToString() },
                { "normal_x", normalX.ToString(CultureInfo.InvariantCulture) }, { "normal_y", normalY.ToString(CultureInfo.InvariantCulture) }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Both numbers are sent as decimal strings; for example, color 65280 and similarity 40
        /// give {"type":"601","color":"65280","similarity":"40"}.
        /// </summary>
        public void RequestChromaKeyOn(uint color, int similarity)
        {
            Logger.Instance.Info("RequestChromaKeyOn called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsChromaKeyOnRequest).ToString() }, { "color", color.ToString() }, { "similarity", similarity.ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Carries only the type code 611.
        /// </summary>
        public void RequestChromaKeyOff()
        {
            Logger.Instance.Info("RequestChromaKeyOff called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsChromaKeyOffRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Sends only the color, as a decimal string, under code 621.
        /// </summary>
        public void RequestChromaKeyColor(uint color)
        {
            Logger.Instance.Info("RequestChromaKeyColor called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsChromaKeyColorRequest).ToString() }, { "color", color.ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Sends only the similarity, as a decimal string, under code 631.
        /// </summary>
        public void RequestChromaKeySimilarity(int similarity)
        {
            Logger.Instance.Info("RequestChromaKeySimilarity called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsChromaKeySimilarityRequest).ToString() }, { "similarity", similarity.ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Carries only the type code; the list arrives through OnMicSearchResponse.
        /// </summary>
        public void RequestMicSearch()
        {
            Logger.Instance.Info("RequestMicSearch called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsMicSearchRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// The volume uses InvariantCulture like the webcam values; for example, 0.8 is sent as
        /// "0.8" next to the device id.
        /// </summary>
        public void RequestMicOn(string deviceId, float volume)
        {
            Logger.Instance.Info("RequestMicOn called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsMicOnRequest).ToString() }, { "device_id", deviceId }, { "volume", volume.ToString(CultureInfo.InvariantCulture) },
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Carries only the type code 711.
        /// </summary>
        public void RequestMicOff()
        {
            Logger.Instance.Info("RequestMicOff called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.SettingsMicOffRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// Carries only the type code 901; the reply raises OnExitResponse whether or not it
        /// reports an error.
        /// </summary>
        public void RequestExit()
        {
            Logger.Instance.Info("RequestExit called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.NcStreamerExitRequest).ToString() }
            });
            _WebSocket.Send(value);
        }

        /// <summary>
        /// The URL is sent under the key "streaming_url"; the reply fires OnStreamingUrlResponse
        /// without passing any data back.
        /// </summary>
        public void RequestStreamingUrl(string url)
        {
            Logger.Instance.Info("RequestStreamingUrl called");

            if (_IsBusy)
            {
                OnError(ErrorCategory.Misc, 0, _BusyMessage);
                return;
            }

            _IsBusy = true;

            string value = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "type", ((int)MessageType.StreamingUrlRequest).ToString() }, { "streaming_url", url }
            });
            _WebSocket.Send(value);
        }
        #endregion public_function
    }
}
