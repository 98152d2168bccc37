/*
 * Runs the Rollbar client against the RollbarServer.exe process and checks the JSON payloads that
 * the process prints. A fixture shared by the test class starts the server once, waits for its
 * first line and points the Rollbar URLs at it. Each test then reads one printed payload for every
 * report it expects to be sent. Lines arrive from the process asynchronously, so they pass through
 * a blocking queue that is read with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.zenterio;
using Newtonsoft.Json.Linq;
using rollbar;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests {
    /// <summary>
    /// Starts the stand-in Rollbar server on a free port of 127.0.0.1, points Rollbar at it and
    /// reads the payloads that it prints.
    /// </summary>
    public class RollbarServerFixture : IDisposable {
        /// <summary>
        /// The server process, killed in Dispose.
        /// </summary>
        readonly Process server;
        /// <summary>
        /// Each non-null line of the server's output, in order of arrival.
        /// </summary>
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public RollbarServerFixture() {
            // Port 0 lets the system pick a free port, which is released again so the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RollbarServer.exe");
            // Started through mono with its output redirected, so its printed payloads can be
            // read.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            server.OutputDataReceived += (sender, args) => {
                // Null Data marks the end of the output and is dropped.
                if (args.Data != null) {
                    lines.Add(args.Data);
                }
            };
            server.BeginOutputReadLine();
            // Waits for the listening line, so no report goes out before the server accepts
            // requests.
            nextLine();
            Rollbar.externalIpUrl = "http://127.0.0.1:" + port + "/";
            Rollbar.itemApiUrl = Rollbar.externalIpUrl + "api/1/item/";
        }

        string nextLine() {
            // Waits up to 20000 ms; if no line comes, the test fails.
            Assert.True(lines.TryTake(out var line, 20000), "the stand-in printed nothing");
            return line;
        }

        public JObject nextPayload() => JObject.Parse(nextLine());

        public void Dispose() {
            server.Kill();
        }
    }

    /// <summary>
    /// All tests in this class share one server and one output queue.
    /// </summary>
    public class RollbarTests : IClassFixture<RollbarServerFixture> {
        readonly RollbarServerFixture server;

        public RollbarTests(RollbarServerFixture server) {
            this.server = server;
        }

        [Fact]
        public void trackExceptionPostsTheReport() {
            var rollbar = new Rollbar("token", "1.0");
            // Reports sent before the external IP has come back carry none.
            JObject payload;
            var tries = 0;
            do {
                rollbar.TrackError("waiting for the IP");
                payload = server.nextPayload();
            } while (payload.SelectToken("data.request.user_ip") == null && ++tries < 50);
            Assert.Equal("127.0.0.1", (string) payload.SelectToken("data.request.user_ip"));

            try {
                throw new InvalidOperationException("my_class failed");
            } catch (Exception e) {
                rollbar.TrackException(e);
            }

            payload = server.nextPayload();
            // Token, environment and code version: the environment is expected to be
            // ENV_PRODUCTION when none is given, and the version matches the dll's.
            Assert.Equal("token", (string) payload["access_token"]);
            Assert.Equal(Rollbar.ENV_PRODUCTION, (string) payload.SelectToken("data.environment"));
            Assert.Equal(IO.getDllVersion(), (string) payload.SelectToken("data.code_version"));
            var exception = payload.SelectToken("data.body.trace.exception");
            Assert.Equal("my_class failed", (string) exception["message"]);
            // The test expects its own method name inside the class field and among the frames'
            // methods.
            Assert.Contains(nameof(trackExceptionPostsTheReport), (string) exception["class"]);
            Assert.Contains(payload.SelectToken("data.body.trace.frames"), f => ((string) f["method"]).Contains(nameof(trackExceptionPostsTheReport)));
            // No null value may appear anywhere in the payload.
            Assert.DoesNotContain(payload.Descendants(), t => t.Type == JTokenType.Null);
        }

        [Fact]
        public void reportsCarryTheCurrentStackWhenNoneWasThrownAndCancellationSendsNothing() {
            var rollbar = new Rollbar("token", "1.0");
            // A cancellation sends nothing, so the next payload read belongs to the second report.
            rollbar.TrackException(new OperationCanceledException());
            rollbar.TrackException(new Exception("never thrown"));
            var payload = server.nextPayload();
            Assert.Equal("never thrown", (string) payload.SelectToken("data.body.trace.exception.message"));
            // An exception that was never thrown has no stack of its own, so the report carries
            // the current stack, which holds this test's name.
            Assert.Contains(nameof(reportsCarryTheCurrentStackWhenNoneWasThrownAndCancellationSendsNothing), (string) payload.SelectToken("data.client.fullStackTrace"));

            // A plain error text is reported as an exception message and carries the current stack
            // too.
            rollbar.TrackError("error text");
            payload = server.nextPayload();
            Assert.Equal("error text", (string) payload.SelectToken("data.body.trace.exception.message"));
            Assert.Contains(nameof(reportsCarryTheCurrentStackWhenNoneWasThrownAndCancellationSendsNothing), (string) payload.SelectToken("data.client.fullStackTrace"));
        }
    }
}
