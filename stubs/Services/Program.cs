// Stand-in for the services the programs call over HTTP: the attestation service (ports 5050 and 9000),
// the IAD analysis model (port 5002) and IID.exe's detection service (port 5000).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services
{
    /// <summary>One HttpListener on ports 5050, 9000, 5002 and 5000 of every address; all routes on all ports.</summary>
    public static class Server
    {
        private static readonly string[] Names = { "sign", "pcr", "quote", "akpub" };
        private static readonly ConcurrentDictionary<string, string[]> Issued = new ConcurrentDictionary<string, string[]>();
        private static readonly ConcurrentDictionary<string, string[]> Registered = new ConcurrentDictionary<string, string[]>();
        private static readonly ConcurrentDictionary<string, string> Records = new ConcurrentDictionary<string, string>();
        private static readonly object Gate = new object();
        private static HttpListener listener;

        public static void Start()
        {
            lock (Gate)
            {
                if (listener != null)
                {
                    return;
                }
                var started = new HttpListener();
                foreach (var port in new[] { 5050, 9000, 5002, 5000 })
                {
                    started.Prefixes.Add("http://+:" + port + "/");
                }
                started.Start();
                listener = started;
                new Thread(() => Loop(started)) { IsBackground = true }.Start();
            }
        }

        private static void Loop(HttpListener server)
        {
            while (server.IsListening)
            {
                try
                {
                    var context = server.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
                catch (Exception)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                Route(context, reader.ReadToEnd());
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                Reply(context, 400, "text/plain", "bad request");
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        private static void Route(HttpListenerContext context, string body)
        {
            var method = context.Request.HttpMethod;
            var path = context.Request.Url.AbsolutePath;
            if (method == "GET" && path == "/api/auth")
            {
                var query = context.Request.QueryString;
                var parts = new[] { "identity", "request_domain", "request_ip", "accept_domain", "accept_ip" }
                    .Select(key => (query[key] ?? "").Trim()).ToArray();
                var values = Names.Select(name => Hash(name + "|" + string.Join("|", parts))).ToArray();
                Issued[parts[0]] = values;
                var data = new JsonObject(Names.Select((name, i) => KeyValuePair.Create(name, (JsonNode)values[i])));
                Json(context, new JsonObject { ["code"] = 200, ["data"] = data });
            }
            else if (method == "POST" && path == "/addRz")
            {
                var posted = JsonNode.Parse(body).AsObject();
                var identity = posted["Identity"]?.ToString() ?? throw new FormatException("no Identity");
                Records[identity] = posted.ToJsonString();
                Json(context, new JsonObject { ["code"] = 200 });
            }
            else if (method == "GET" && path.StartsWith("/queryRzById/", StringComparison.Ordinal))
            {
                var id = Uri.UnescapeDataString(path.Substring("/queryRzById/".Length));
                if (Records.TryGetValue(id, out var record))
                {
                    Reply(context, 200, "application/json", record);
                }
                else
                {
                    Reply(context, 404, "text/plain", "no record for " + id);
                }
            }
            else if (method == "POST" && (path == "/api/register" || path == "/api/auth"))
            {
                var posted = JsonNode.Parse(body).AsObject();
                var identity = posted["identity"]?.ToString() ?? "";
                var values = Names.Select(name => posted[name]?.ToString()).ToArray();
                var known = path == "/api/register" ? Issued : Registered;
                var valid = known.TryGetValue(identity, out var expected) && expected.SequenceEqual(values);
                if (valid && path == "/api/register")
                {
                    Registered[identity] = values;
                }
                Json(context, new JsonObject { ["code"] = 200, ["data"] = new JsonObject { ["valid"] = valid } });
            }
            else if (method == "POST" && path == "/")
            {
                JsonNode.Parse(body).AsObject();
                var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(body));
                var scores = new JsonArray();
                for (var i = 0; i < 19; i++)
                {
                    scores.Add((bytes[i] / 255.0).ToString("0.0000", CultureInfo.InvariantCulture));
                }
                Json(context, new JsonObject { ["code"] = "200", ["value"] = scores });
            }
            else if (method == "GET" && (path == "/1/" || path == "/2/"))
            {
                Reply(context, 200, "text/plain", "detection done");
            }
            else
            {
                Reply(context, 404, "text/plain", "not found");
            }
        }

        private static string Hash(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static void Json(HttpListenerContext context, JsonNode node)
        {
            Reply(context, 200, "application/json", node.ToJsonString());
        }

        private static void Reply(HttpListenerContext context, int status, string type, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var response = context.Response;
            try
            {
                response.StatusCode = status;
                response.ContentType = type + "; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Server.Start();
            Console.WriteLine("Services listening on ports 5050, 9000, 5002 and 5000 of every address.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
