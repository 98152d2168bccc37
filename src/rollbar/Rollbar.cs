// ReSharper disable InconsistentNaming
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using com.zenterio;
using JsonFx.AddOns;
using JsonFx.Json;

namespace rollbar {
    /// <summary>
    /// Reports errors to a Rollbar item endpoint. TrackException and TrackError capture a message
    /// and stack trace, and newRollbarError parses the trace into frames and wraps it with system
    /// data in a RollbarModel. sendToRollbar then serializes that model to JSON and posts it. The
    /// external IP placed in reports is looked up through externalIpUrl at construction and again
    /// for each report.
    /// </summary>
    public class Rollbar {
        const string LINE_BREAK = " \n <br> \n ";
        public const string ENV_PRODUCTION = "Production";
        public const string ENV_BETA = "Beta";
        public const string ENV_EDITOR = "Editor";

        /// <summary>
        /// Where reports and the external IP lookup go; set before a Rollbar is constructed.
        /// </summary>
        public static string itemApiUrl = "https://api.rollbar.com/api/1/item/";
        public static string externalIpUrl = "https://ipv4.icanhazip.com/";

        /// <summary>
        /// Copied into each report's data; defaults to production.
        /// </summary>
        public string environment = ENV_PRODUCTION;
        public string accessToken;
        public string appVersion;
        public string dllVersion;
        /// <summary>
        /// Written only by the GET callback; stays null until a lookup answer has arrived.
        /// </summary>
        string externalIp;

        public Rollbar(string accessToken, string appVersion) {
            this.accessToken = accessToken;
            this.appVersion = appVersion;
            dllVersion = IO.getDllVersion();
            // Started here so an address may already be known by the time of the first report.
            getCurrentExternalIp();
        }

        /// <summary>
        /// Returns externalIp as it stands when GET returns. That is this lookup's answer only if
        /// its callback has already run; otherwise it is the previous answer or null.
        /// </summary>
        string getCurrentExternalIp() {
            RestExtensions.GET<string>(new Uri(externalIpUrl), resp => { externalIp = resp; });
            return externalIp;
        }

        public void TrackException(Exception e, bool showErrorToUser = false) {
            try {
                // Cancellations are dropped without logging or reporting.
                if (e is OperationCanceledException) {
                    return;
                }

                if (DebugBuild.isDebugBuild | showErrorToUser) {
                    Log.printStacktrace(e);
                }

                // An exception that was never thrown has no StackTrace, so the trace of the
                // current call, which begins in TrackException, is used instead.
                var stackTrace = e.StackTrace ?? new StackTrace().ToString();
                sendToRollbar(newRollbarError(e.Message, stackTrace));
            } catch (Exception) {
                // getting rich error messages fails, don't pass this up
            }
        }

        public void TrackError(string err, bool showErrorToUser = true) {
            // The captured trace begins at TrackError itself, so the first line, which feeds the
            // title and class, names this method rather than its caller.
            var stackTrace = new StackTrace().ToString();
            sendToRollbar(newRollbarError(err, stackTrace));
        }

        /// <summary>
        /// logType becomes data.level; both callers use the default "error".
        /// </summary>
        private RollbarModel newRollbarError(string message, string stackTrace, string logType = "error") {
            var rollbarModel = new RollbarModel();
            rollbarModel.access_token = accessToken;

            var body = new Body();
            var trace = new Trace();
            var exception = new RException();

            exception.message = message;
            trace.exception = exception;
            body.trace = trace;

            rollbarModel.data = getSysData();

            // The same parsed stack feeds the frames here and the report's class and title below.
            var stack = toStack(stackTrace);
            trace.frames = toFrames(stack);

            // className is the first line's code up to its first colon; fullStackTrace is the
            // message, a newline and the raw trace in either branch.
            if (stack.className != null) {
                exception._class = stack.className;
                rollbarModel.data.client.fullStackTrace = message + "\n" + stackTrace;
            } else {
                exception._class = stackTrace.Split('\n').First();
                rollbarModel.data.client.fullStackTrace = message + "\n" + stackTrace;
            }

            rollbarModel.data.title = getTitleFromStack(message, stack);
            rollbarModel.data.level = logType;
            rollbarModel.data.body = body;
            return rollbarModel;
        }

        /// <summary>
        /// Message "Boom" with a first line "Foo.Bar () (at A.cs:7)" gives the title "Boom:Foo.Bar
        /// ()". The result is null when there is no first line or its code part is empty.
        /// </summary>
        string getTitleFromStack(string logString, Stack stackTrace) {
            if (stackTrace.lines.isNullOrEmpty()) {
                return null;
            }

            if (!stackTrace.lines[0].lineOfCode.isNullOrEmpty()) {
                // An empty or null message is replaced by "unknown logString", so the title still
                // names the failing line.
                return (logString.isNullOrEmpty() ? "unknown logString" : logString) +
                    ":" + stackTrace.lines[0].lineOfCode;
            }

            return null;
        }

        Data getSysData() {
            var data = new Data();
            data.server = new Server();
            data.client = new Client();
            data.client.javascript = new Javascript();
            data.request = new Request();

            data.environment = environment;
            // The OS version string is reused below as the server host and as the client's
            // browser.
            data.platform = Environment.OSVersion.VersionString ?? "";
            data.language = "C#";
            data.code_version = dllVersion;
            data.server.host = data.platform;
            data.client.appVersion = appVersion;
            data.client.isDebugMode = DebugBuild.isDebugBuild;
            data.client.javascript.browser = data.platform;
            // Each report starts another IP lookup and uses whatever address is known at that
            // moment.
            data.request.user_ip = getCurrentExternalIp();
            return data;
        }

        /// <summary>
        /// Keeps only IPv4 addresses and joins them with underscores, so addresses a and b give
        /// "a_b"; with none left, ReduceFold has nothing to aggregate and throws.
        /// </summary>
        static string getInternalIp() {
            // The following line obtains the IP of the current PC. At first, the current PCs host name is obtained using
            // the "Dns.GetHostName();" method.
            //
            // The "Dns.GetHostName();" is used to obtain the current hostname. The next step is to find out the IP of the
            // current PC using the hostname we have just acquired. The "Dns.GetHostEntry(...)" is used for that purpose.
            // It accepts the hostname for which we desire to find the IP. After we have acquired it, we simply convert
            // the result to a string.
            return Dns.GetHostEntry(Dns.GetHostName())
                      .AddressList.Filter(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                      .Map(x => x?.ToString() ?? "")
                      .ReduceFold((a, b) => a + "_" + b);
        }

        /// <summary>
        /// Expects lines of the form "method (at path:line)". For example, "Foo.Bar () (at
        /// A.cs:42)" gives lineOfCode "Foo.Bar ()", path "A.cs" and lineNr 42, with the trailing
        /// ")" dropped before parsing.
        /// </summary>
        Stack toStack(string stackTrace) {
            var lines = stackTrace.Split('\n');
            var stack = new Stack();
            
            foreach (var line in lines) {
                try {
                    var stackEntry = new StackEntry();
                    // The entry is added before parsing, so a line that fails to parse still
                    // appears with whatever fields were already set.
                    stack.lines.Add(stackEntry);
                    var filenameIndex = line.IndexOf(" (at ");
                    // The test is greater than zero, not zero or more, so a line that starts with
                    // the marker is kept whole as code.
                    if (filenameIndex > 0) {
                        stackEntry.lineOfCode = line.Substring(0, filenameIndex);

                        var stackPath = line.Substring(filenameIndex + 5);

                        var parts = stackPath.Split(':');
                        // A path with its own colon, such as a drive letter, splits into three
                        // parts and is kept whole, with lineNr left at 0.
                        if (parts.Length == 2) {
                            stackEntry.path = parts[0];
                            stackEntry.lineNr = int.Parse(parts[1].Substring(0, parts[1].Length - 1));
                        } else {
                            stackEntry.path = stackPath;
                        }
                    } else {
                        stackEntry.lineOfCode = line;
                    }
                } catch (Exception e) {
                    Log.printStacktrace(e);
                }
            }

            return stack;
        }

        /// <summary>
        /// One frame per entry: a missing path stays null, an unknown line number is 0 and a
        /// missing line of code becomes "".
        /// </summary>
        List<Frame> toFrames(Stack stackTrace) {
            var frames = new List<Frame>();
            foreach (var stackEntry in stackTrace.lines) {
                try {
                    var frame = new Frame();
                    frame.filename = stackEntry.path;
                    frame.method = stackEntry.lineOfCode ?? "";
                    frame.lineno = stackEntry.lineNr;
                    frames.Add(frame);
                } catch (Exception e) {
                    Log.printStacktrace(e);
                }
            }

            return frames;
        }
        
        /// <summary>
        /// The model uses _class and _params because class and params are C# keywords. The Replace
        /// calls rename only the keys: a quote inside a JSON string is escaped, so "_class": is never
        /// text of a value.
        /// </summary>
        void sendToRollbar(RollbarModel rollbarModel) {
            var writer = new JsonWriter(new JsonFx.Serialization.DataWriterSettings(new SkipNullJsonResolverStrategy()));
            var json = writer.Write(rollbarModel);

            json = json.Replace("\"_class\":", "\"class\":");
            json = json.Replace("\"_params\":", "\"params\":");

            // The JSON travels as the single "payload" parameter; the POST call's result is not
            // used here.
            var parameters = new Dictionary<string, string> {
                {"payload", json}
            };

            RestExtensions.POST<string>(new Uri(itemApiUrl), parameters);
        }

        private class Stack {
            public List<StackEntry> lines = new List<StackEntry>();

            internal string className {
                get {
                    try {
                        return lines[0].lineOfCode.Split(':')[0];
                    } catch {
                        return null;
                    }
                }
            }
        }

        private class StackEntry {
            public string lineOfCode;
            /// <summary>
            /// lineNr is zero when the line had no parsable number; path is null when the line had
            /// no " (at " marker.
            /// </summary>
            internal int lineNr;
            internal string path;
        }
    }


    /// <summary>
    /// From https://docs.rollbar.com/docs/net
    /// </summary>
    [Serializable]
    public class Context {
        public List<string> pre { get; set; }
        public List<object> post { get; set; }
    }

    [Serializable]
    public class Kwargs {
        public bool force { get; set; }
    }

    /// <summary>
    /// Rollbar.toFrames fills filename, method and lineno; the other members keep their defaults.
    /// </summary>
    [Serializable]
    public class Frame {
        public string filename { get; set; }
        public int lineno { get; set; }
        public int colno { get; set; }
        public string method { get; set; }
        public string code { get; set; }
        public Context context { get; set; }
        public List<object> args { get; set; }
        public Kwargs kwargs { get; set; }
    }

    /// <summary>
    /// newRollbarError sets _class and message; description is left unset.
    /// </summary>
    [Serializable]
    public class RException {
        public string _class { get; set; }
        public string message { get; set; }
        public string description { get; set; }
    }

    [Serializable]
    public class Trace {
        public List<Frame> frames { get; set; }
        public RException exception { get; set; }
    }

    [Serializable]
    public class Message {
        public string body { get; set; }
        public string route { get; set; }
        public double time_elapsed { get; set; }
    }

    [Serializable]
    public class CrashReport {
        public string raw { get; set; }
    }

    [Serializable]
    public class Body {
        public Trace trace { get; set; }
        public List<object> trace_chain { get; set; }
        public Message message { get; set; }
        public CrashReport crash_report { get; set; }
    }

    [Serializable]
    public class Headers {
        public string Accept { get; set; }
        public string Referer { get; set; }
    }

    [Serializable]
    public class Params {
        public string controller { get; set; }
        public string action { get; set; }
    }

    [Serializable]
    public class GET {
    }

    [Serializable]
    public class POST {
    }

    /// <summary>
    /// Of these members, Rollbar sets only user_ip; _params would be written as "params" by
    /// sendToRollbar.
    /// </summary>
    [Serializable]
    public class Request {
        public string url { get; set; }
        public string method { get; set; }
        public Headers headers { get; set; }
        public Params _params { get; set; }
        public GET GET { get; set; }
        public string query_string { get; set; }
        public POST POST { get; set; }
        public string body { get; set; }
        public string user_ip { get; set; }
    }

    [Serializable]
    public class Person {
        public string id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
    }

    [Serializable]
    public class Server {
        public string host { get; set; }
        public string root { get; set; }
        public string branch { get; set; }
        public string code_version { get; set; }
        /// <summary>
        /// Use the full sha.
        /// </summary>
        [Obsolete("Use the full sha.")]
        public string sha { get; set; }
    }

    [Serializable]
    public class Javascript {
        public string browser { get; set; }
        public string code_version { get; set; }
        public bool source_map_enabled { get; set; }
        public bool guess_uncaught_frames { get; set; }
    }

    /// <summary>
    /// appVersion, isDebugMode and fullStackTrace are public fields, not properties; getSysData and
    /// newRollbarError fill them along with javascript.
    /// </summary>
    [Serializable]
    public class Client {
        public string appVersion;
        public bool isDebugMode;
        public Javascript javascript { get; set; }
        public string fullStackTrace;
    }

    [Serializable]
    public class Custom {
    }

    [Serializable]
    public class Notifier {
        public string name { get; set; }
        public string version { get; set; }
    }

    /// <summary>
    /// Rollbar fills only environment, platform, language, code_version, server, client, request,
    /// title, level and body; the other members keep their defaults.
    /// </summary>
    [Serializable]
    public class Data {
        public string environment { get; set; }
        public Body body { get; set; }
        public string level { get; set; }
        public int timestamp { get; set; }
        public string code_version { get; set; }
        public string platform { get; set; }
        public string language { get; set; }
        public string framework { get; set; }
        public string context { get; set; }
        public Request request { get; set; }
        public Person person { get; set; }
        public Server server { get; set; }
        public Client client { get; set; }
        public Custom custom { get; set; }
        public string fingerprint { get; set; }
        public string title { get; set; }
        public string uuid { get; set; }
        public Notifier notifier { get; set; }
    }

    /// <summary>
    /// Root of each report: sendToRollbar serializes it and posts the JSON, with the access token
    /// at the top level beside data.
    /// </summary>
    [Serializable]
    public class RollbarModel {
        public string access_token { get; set; }
        public Data data { get; set; }
    }
}
