/*
 * Runs a console client for the streaming tool: it picks the port from the first argument or the
 * default, attaches a printing handler to every client event, connects, then turns each line of
 * standard input into one call on the client. Run and the event handlers only meet through the
 * shared client. Replies come back through the events, so a command's output can appear after
 * later prompts or commands. The loop ends when standard input ends, and Main returns with it.
 */
using System;
using System.Linq;

namespace NcStreamer.Remote.Example
{
    /// <summary>
    /// A short caller of the library: sets up and connects the client, prints every event, and
    /// sends one request for each command read from standard input, without waiting for replies.
    ///     dotnet run --project example -- [PORT]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Only the first argument is read and any others are ignored. ushort.Parse throws on
            // text that is not a number from 0 to 65535 (for example 70000), and that exception is
            // not caught here.
            if (args.Length > 0)
            {
                NcStreamerRemote.SetUp(ushort.Parse(args[0]));
            }
            else
            {
                NcStreamerRemote.SetUpDefault();
            }
            // The result is only printed, and Connect below is called whether it is true or false.
            Console.WriteLine("ExistsStreamer: {0}", NcStreamerRemote.ExistsStreamer());

            // Every handler below is attached before Connect, so each one is in place for whatever
            // the connection raises.
            NcStreamerRemote client = NcStreamerRemote.Get();
            client.OnConnect += () => Console.WriteLine("OnConnect");
            client.OnDisconnect += () => Console.WriteLine("OnDisconnect");
            client.OnError += (category, code, message) => Console.WriteLine("OnError {0} {1} {2}", category, code, message);
            client.OnStartEvent += (sourceTitle, userPage, privacy, description, mic, serviceProvider, streamUrl, postUrl, id, videoId, accessToken) =>
                Console.WriteLine("OnStartEvent sourceTitle={0} userPage={1} privacy={2} description={3} mic={4} serviceProvider={5} streamUrl={6} postUrl={7} id={8} videoId={9} accessToken={10}",
                    sourceTitle, userPage, privacy, description, mic, serviceProvider, streamUrl, postUrl, id, videoId, accessToken);
            client.OnStopEvent += source => Console.WriteLine("OnStopEvent {0}", source);
            client.OnStatusResponse += (status, source, userName, quality) =>
                Console.WriteLine("OnStatusResponse status={0} source={1} userName={2} quality={3}", status, source, userName, quality);
            client.OnStartResponse += success => Console.WriteLine("OnStartResponse {0}", success);
            client.OnStopResponse += success => Console.WriteLine("OnStopResponse {0}", success);
            client.OnQualityUpdateResponse += success => Console.WriteLine("OnQualityUpdateResponse {0}", success);
            // Device ids are joined with single spaces. An empty list prints just the event name
            // and a trailing space.
            client.OnWebcamSearchResponse += devices =>
                Console.WriteLine("OnWebcamSearchResponse {0}", string.Join(" ", devices.Select(device => device.Id)));
            client.OnWebcamOnResponse += () => Console.WriteLine("OnWebcamOnResponse");
            client.OnWebcamOffResponse += () => Console.WriteLine("OnWebcamOffResponse");
            client.OnWebcamSizeResponse += () => Console.WriteLine("OnWebcamSizeResponse");
            client.OnWebcamPositionResponse += () => Console.WriteLine("OnWebcamPositionResponse");
            client.OnChromaKeyOnResponse += () => Console.WriteLine("OnChromaKeyOnResponse");
            client.OnChromaKeyOffResponse += () => Console.WriteLine("OnChromaKeyOffResponse");
            client.OnChromaKeyColorResponse += () => Console.WriteLine("OnChromaKeyColorResponse");
            client.OnChromaKeySimilarityResponse += () => Console.WriteLine("OnChromaKeySimilarityResponse");
            client.OnMicSearchResponse += devices =>
                Console.WriteLine("OnMicSearchResponse {0}", string.Join(" ", devices.Select(device => device.Id + "=" + device.Name)));
            client.OnMicOnResponse += () => Console.WriteLine("OnMicOnResponse");
            client.OnMicOffResponse += () => Console.WriteLine("OnMicOffResponse");
            client.OnExitResponse += () => Console.WriteLine("OnExitResponse");
            client.OnStreamingUrlResponse += () => Console.WriteLine("OnStreamingUrlResponse");
            client.Connect();

            string line;
            // Console.ReadLine gives null once input ends, for example at the end of a piped file,
            // and that ends the program.
            while ((line = Console.ReadLine()) != null)
            {
                // Only spaces separate words, and RemoveEmptyEntries drops the empty words between
                // repeated spaces. A blank or all-space line gives no words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                // For example, "  start  My Game " trims to "start  My Game". Cutting off "start"
                // and trimming again leaves "My Game", keeping the spaces inside the title.
                string rest = line.Trim().Substring(words[0].Length).Trim();
                try
                {
                    // Missing arguments (IndexOutOfRangeException), unparsable numbers
                    // (FormatException) and anything the client throws are caught here. The error
                    // is printed with the command word and the loop goes on.
                    Run(client, words, rest);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: {1}", words[0], e.Message);
                }
            }
        }

        /// <summary>
        /// Calls the client's method for one command. TITLE and URL are the rest of the line.
        /// </summary>
        private static void Run(NcStreamerRemote client, string[] words, string rest)
        {
            // Words after the ones a command uses are ignored, so "quality 720p extra" sends only
            // "720p".
            switch (words[0])
            {
                case "status":
                    client.RequestStatus();
                    break;
                case "start":
                    // "start" with nothing after it passes an empty title rather than null.
                    client.RequestStart(rest);
                    break;
                case "stop":
                    client.RequestStop(rest);
                    break;
                case "quality":
                    client.RequestQualityUpdate(words[1]);
                    break;
                case "webcam-search":
                    client.RequestWebcamSearch();
                    break;
                case "webcam-on":
                    // The order is device id, then four numbers that are passed straight through.
                    // float.Parse reads them with the current culture's decimal separator.
                    client.RequestWebcamOn(words[1], float.Parse(words[2]), float.Parse(words[3]), float.Parse(words[4]), float.Parse(words[5]));
                    break;
                case "webcam-off":
                    client.RequestWebcamOff();
                    break;
                case "webcam-size":
                    client.RequestWebcamSize(float.Parse(words[1]), float.Parse(words[2]));
                    break;
                case "webcam-position":
                    client.RequestWebcamPosition(float.Parse(words[1]), float.Parse(words[2]));
                    break;
                case "chromakey-on":
                    // uint.Parse takes only decimal digits here, so a colour is typed as a number
                    // such as 4278255360, not in hex. The similarity is an int.
                    client.RequestChromaKeyOn(uint.Parse(words[1]), int.Parse(words[2]));
                    break;
                case "chromakey-off":
                    client.RequestChromaKeyOff();
                    break;
                case "chromakey-color":
                    client.RequestChromaKeyColor(uint.Parse(words[1]));
                    break;
                case "chromakey-similarity":
                    client.RequestChromaKeySimilarity(int.Parse(words[1]));
                    break;
                case "mic-search":
                    client.RequestMicSearch();
                    break;
                case "mic-on":
                    client.RequestMicOn(words[1], float.Parse(words[2]));
                    break;
                case "mic-off":
                    client.RequestMicOff();
                    break;
                case "url":
                    // Like "start", this takes the rest of the line, so a URL keeps any spaces in
                    // it.
                    client.RequestStreamingUrl(rest);
                    break;
                case "exit":
                    client.RequestExit();
                    break;
                case "reconnect":
                    // Reconnecting is done by the client. Its outcome shows up only through
                    // OnConnect, OnDisconnect or OnError.
                    client.Reconnect();
                    break;
                case "state":
                    // GetState is read directly rather than through an event, so this prints at
                    // once.
                    Console.WriteLine("state: {0}", client.GetState());
                    break;
                default:
                    // Unknown commands are reported and send nothing.
                    Console.WriteLine("unknown command: {0}", words[0]);
                    break;
            }
        }
    }
}
