// Stand-in for the Rollbar item API and the external-IP service, which can't be reached here.
// Start: mono RollbarServer.exe PORT. It listens on http://127.0.0.1:PORT/. A GET answers the
// caller's IP address as text; a POST to /api/1/item/ takes the form field payload, prints it on
// one line and answers with a new uuid, or 403 when the payload has no access_token.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class RollbarServer {
    static void Main(string[] args) {
        var listener = new HttpListener();
        var prefix = "http://127.0.0.1:" + args[0] + "/";
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("listening on " + prefix);
        while (true) {
            var context = listener.GetContext();
            var request = context.Request;
            try {
                if (request.HttpMethod == "GET") {
                    answer(context, 200, request.RemoteEndPoint.Address.ToString());
                } else if (request.Url.AbsolutePath == "/api/1/item/") {
                    postItem(context);
                } else {
                    answer(context, 404, error("not found"));
                }
            } catch (Exception e) {
                answer(context, 400, error(e.Message));
            }
        }
    }

    static void postItem(HttpListenerContext context) {
        var form = new StreamReader(context.Request.InputStream).ReadToEnd()
            .Split('&')
            .Select(field => field.Split(new[] {'='}, 2))
            .ToDictionary(field => WebUtility.UrlDecode(field[0]), field => WebUtility.UrlDecode(field.Length > 1 ? field[1] : ""));
        var payload = JObject.Parse(form["payload"]);
        if (payload["access_token"] == null) {
            answer(context, 403, error("access_token missing"));
            return;
        }

        Console.WriteLine(payload.ToString(Formatting.None));
        answer(context, 200, new JObject {["err"] = 0, ["result"] = new JObject {["uuid"] = Guid.NewGuid().ToString()}}.ToString());
    }

    static string error(string message) {
        return new JObject {["err"] = 1, ["message"] = message}.ToString();
    }

    static void answer(HttpListenerContext context, int status, string body) {
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
