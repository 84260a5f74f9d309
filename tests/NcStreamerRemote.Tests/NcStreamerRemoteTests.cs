using NcStreamer.Remote;
using System;
using System.Globalization;
using WebSocketSharp;
using Xunit;

namespace NcStreamer.Remote.Tests
{
    /// <summary>
    /// One test a job, through the real client and the stand-in tool. Each test leaves the tool
    /// standby and the client connected.
    /// </summary>
    public class NcStreamerRemoteTests : IClassFixture<ToolFixture>
    {
        #region variable
        private readonly ToolFixture _Tool;
        private readonly NcStreamerRemote _Client;
        #endregion variable

        public NcStreamerRemoteTests(ToolFixture tool)
        {
            _Tool = tool;
            _Client = tool.Client;
        }

        [Fact]
        public void StatusReportsStandbyAndUser()
        {
            _Client.RequestStatus();
            // The fields are status, source title, user name and quality. The title is empty while
            // standby, and the quality may have been set by another test, so only the prefix is
            // compared.
            Assert.StartsWith("Status|standby||alice|", _Tool.Next());
        }

        [Fact]
        public void QualityUpdateShowsInStatus()
        {
            // The tool answers a setting with no error, which the client reports as True.
            _Client.RequestQualityUpdate("720p");
            _Tool.Expect("Quality True");
            _Client.RequestStatus();
            _Tool.Expect("Status|standby||alice|720p");
        }

        [Fact]
        public void StartGoesOnAirWithTheStreamingUrl()
        {
            // The URL set here is what the tool later puts into the start event's streamUrl field.
            _Client.RequestStreamingUrl("rtmp://example/live");
            _Tool.Expect("StreamingUrl");
            // An empty title is refused. The client raises the False response first and then an
            // error carrying the tool's message.
            _Client.RequestStart("");
            _Tool.Expect("Start False");
            _Tool.Expect("Error Start 104 unknown title");

            _Client.RequestStart("Game");
            _Tool.Expect("Start True");
            // The fields are source|userPage|mic|streamUrl|id. The mic is empty because no
            // microphone is on, and the id counts every broadcast so far, so it is left out of the
            // check.
            Assert.StartsWith("StartEvent|Game|alice||rtmp://example/live|", _Tool.Next());
            _Client.RequestStart("Game");
            _Tool.Expect("Start False");
            _Tool.Expect("Error Start 102 not standby: self");

            _Client.RequestStop("Game");
            _Tool.Expect("Stop True");
            _Tool.Expect("StopEvent Game");
        }

        [Fact]
        public void StopGoesStandbyOnlyForTheTitleOnAir()
        {
            _Client.RequestStart("Talk");
            _Tool.Expect("Start True");
            Assert.StartsWith("StartEvent|Talk|", _Tool.Next());

            // A stop with a title other than the one on air is refused and leaves the tool on air.
            // Only the matching title ends the broadcast, and a further stop while standby is
            // refused with a different code.
            _Client.RequestStop("Game");
            _Tool.Expect("Stop False");
            _Tool.Expect("Error Stop 102 title mismatch");
            _Client.RequestStop("Talk");
            _Tool.Expect("Stop True");
            _Tool.Expect("StopEvent Talk");
            _Client.RequestStop("Talk");
            _Tool.Expect("Stop False");
            _Tool.Expect("Error Stop 101 not onAir");
        }

        [Fact]
        public void WebcamSettings()
        {
            // The numbers go out with a decimal point under a culture that writes a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            _Client.RequestWebcamSearch();
            _Tool.Expect("WebcamSearch cam0,cam1");
            _Client.RequestWebcamOn("cam1", 0.25f, 0.25f, 0.5f, 0.5f);
            _Tool.Expect("WebcamOn");
            _Client.RequestWebcamSize(0.5f, 0.5f);
            _Tool.Expect("WebcamSize");
            _Client.RequestWebcamPosition(0.1f, 0.2f);
            _Tool.Expect("WebcamPosition");
            _Client.RequestWebcamOff();
            _Tool.Expect("WebcamOff");
            // cam9 is not among the webcams the fixture gives the tool, so the only event is an
            // error and no WebcamOn response follows.
            _Client.RequestWebcamOn("cam9", 1f, 1f, 0f, 0f);
            _Tool.Expect("Error Misc 0 unknown device");
        }

        [Fact]
        public void ChromaKeySettings()
        {
            _Client.RequestChromaKeyOn(4278255360, 40);
            _Tool.Expect("ChromaKeyOn");
            _Client.RequestChromaKeyColor(4278190335);
            _Tool.Expect("ChromaKeyColor");
            _Client.RequestChromaKeySimilarity(60);
            _Tool.Expect("ChromaKeySimilarity");
            _Client.RequestChromaKeyOff();
            _Tool.Expect("ChromaKeyOff");
        }

        [Fact]
        public void MicSettings()
        {
            // As in WebcamSettings, the 0.8 volume has to arrive written with a decimal point even
            // though this culture writes a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            _Client.RequestMicSearch();
            _Tool.Expect("MicSearch m0=Desk,m1=Headset");
            _Client.RequestMicOn("m1", 0.8f);
            _Tool.Expect("MicOn");
            _Client.RequestMicOff();
            _Tool.Expect("MicOff");
        }

        [Fact]
        public void SecondRequestBeforeTheReplyIsRefused()
        {
            _Client.RequestStatus();
            // The second request is sent before the status reply arrives. The client refuses it
            // with its own error, which comes ahead of the status, and no mic-search response
            // follows.
            _Client.RequestMicSearch();
            _Tool.Expect("Error Misc 0 your previous request is not responded yet");
            Assert.StartsWith("Status|standby|", _Tool.Next());
        }

        [Fact]
        public void ExitEndsTheToolAndReconnectFollowsIt()
        {
            _Client.RequestExit();
            _Tool.Expect("Exit");
            // After the exit reply the tool closes the connection and ends its process, so the
            // disconnect and the process exit both follow.
            _Tool.Expect("Disconnect");
            Assert.True(_Tool.Tool.WaitForExit(5000));
            Assert.False(NcStreamerRemote.ExistsStreamer());

            // The socket library reports a refused connection through its close event alone.
            _Client.Reconnect();
            _Tool.Expect("Disconnect");

            // StartTool starts a new tool process on the same port and waits until it prints that
            // it listens, so the reconnect below finds it.
            _Tool.StartTool();
            Assert.True(NcStreamerRemote.ExistsStreamer());
            _Client.Reconnect();
            _Tool.Expect("Connect");
            Assert.Equal(WebSocketState.Open, _Client.GetState());
        }

        [Fact]
        public void SetUpASecondTimeThrows()
        {
            // The fixture's constructor has already called SetUp once in this process.
            // Assert.Throws needs exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => NcStreamerRemote.SetUp(_Tool.Port));
        }
    }
}
