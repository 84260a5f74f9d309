using NcStreamer.Remote;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace NcStreamer.Remote.Tests
{
    /// <summary>
    /// Starts the stand-in tool on a free port, sets up the one client of the process and connects
    /// it. Every event of the client is queued as one line of text for the tests to wait on.
    /// </summary>
    public class ToolFixture : IDisposable
    {
        #region variable
        private readonly BlockingCollection<string> _Events = new BlockingCollection<string>();
        #endregion variable

        public ToolFixture()
        {
            // The tests block a pool thread while they wait for events. With the pool's few threads
            // the socket's reads then lag, and a reply read after the close that follows it is lost.
            ThreadPool.SetMinThreads(16, 16);
            var listener = new TcpListener(IPAddress.IPv6Loopback, 0);
            listener.Start();
            Port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StartTool();

            NcStreamerRemote.SetUp(Port);
            Client = NcStreamerRemote.Get();
            Client.OnConnect += () => _Events.Add("Connect");
            Client.OnDisconnect += () => _Events.Add("Disconnect");
            Client.OnError += (category, code, message) => _Events.Add(string.Join(" ", "Error", category, code, message));
            Client.OnStartEvent += (source, userPage, privacy, description, mic, serviceProvider, streamUrl, postUrl, id, videoId, accessToken) =>
                _Events.Add(string.Join("|", "StartEvent", source, userPage, mic, streamUrl, id));
            Client.OnStopEvent += source => _Events.Add("StopEvent " + source);
            Client.OnStatusResponse += (status, source, userName, quality) => _Events.Add(string.Join("|", "Status", status, source, userName, quality));
            Client.OnStartResponse += success => _Events.Add("Start " + success);
            Client.OnStopResponse += success => _Events.Add("Stop " + success);
            Client.OnQualityUpdateResponse += success => _Events.Add("Quality " + success);
            Client.OnWebcamSearchResponse += devices => _Events.Add("WebcamSearch " + string.Join(",", devices.Select(d => d.Id)));
            Client.OnWebcamOnResponse += () => _Events.Add("WebcamOn");
            Client.OnWebcamOffResponse += () => _Events.Add("WebcamOff");
            Client.OnWebcamSizeResponse += () => _Events.Add("WebcamSize");
            Client.OnWebcamPositionResponse += () => _Events.Add("WebcamPosition");
            Client.OnChromaKeyOnResponse += () => _Events.Add("ChromaKeyOn");
            Client.OnChromaKeyOffResponse += () => _Events.Add("ChromaKeyOff");
            Client.OnChromaKeyColorResponse += () => _Events.Add("ChromaKeyColor");
            Client.OnChromaKeySimilarityResponse += () => _Events.Add("ChromaKeySimilarity");
            Client.OnMicSearchResponse += devices => _Events.Add("MicSearch " + string.Join(",", devices.Select(d => d.Id + "=" + d.Name)));
            Client.OnMicOnResponse += () => _Events.Add("MicOn");
            Client.OnMicOffResponse += () => _Events.Add("MicOff");
            Client.OnExitResponse += () => _Events.Add("Exit");
            Client.OnStreamingUrlResponse += () => _Events.Add("StreamingUrl");
            Client.Connect();
            Expect("Connect");
        }

        public ushort Port { get; }

        public NcStreamerRemote Client { get; }

        public Process Tool { get; private set; }

        /// <summary>
        /// Starts the NCStreaming executable that the build puts beside the tests and waits until
        /// it listens.
        /// </summary>
        public void StartTool()
        {
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "NCStreaming"),
                $"--port {Port} --user alice --webcam cam0 --webcam cam1 --mic m0=Desk --mic m1=Headset")
            {
                RedirectStandardOutput = true,
            };
            var listening = new ManualResetEventSlim();
            Tool = Process.Start(start);
            Tool.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("listening"))
                {
                    listening.Set();
                }
            };
            Tool.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(10)), "the stand-in tool did not start");
        }

        /// <summary>
        /// Waits for the next event of the client and checks it.
        /// </summary>
        public void Expect(string expected)
        {
            Assert.Equal(expected, Next());
        }

        public string Next()
        {
            Assert.True(_Events.TryTake(out string next, TimeSpan.FromSeconds(5)), "no event came");
            return next;
        }

        public void Dispose()
        {
            if (!Tool.HasExited)
            {
                Tool.Kill();
            }
        }
    }
}
