/*
 * Runs HttpRequest's static GET and POST and its instance HttpGet and HttpPost against an
 * HttpListener on a free loopback port. The constructor starts the listener and a background Serve
 * loop that answers each request. Dispose stops the listener, and the catch in Serve then ends the
 * loop. The tests expect static GET to return a 500 body and "error" when nobody listens, while
 * POST throws. Instance HttpPost returns a 500 body, but HttpGet throws.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using SELNEDOR.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// HttpRequest against a listener on 127.0.0.1: "/fail" answers 500, every other path echoes
    /// the request's method, content type and body as JSON under "data".
    /// </summary>
    public class HttpRequestTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// HttpListener prefixes must end with "/", so the base URL carries the slash and tests
        /// append only the path.
        /// </summary>
        private readonly string url = $"http://127.0.0.1:{Setup.FreePort()}/";

        public HttpRequestTests()
        {
            listener.Prefixes.Add(url);
            listener.Start();
            // Serve is started and not awaited, so the constructor returns while the loop waits
            // for requests.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (HttpListenerException)
                {
                    // Reached when GetContextAsync fails with HttpListenerException, for example
                    // once Dispose has stopped the listener; returning ends the loop.
                    return;
                }
                // The whole body is read before answering, so a GET yields "" and a POST yields
                // exactly what was sent.
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // The JSON for POST api/register is
                // {"data":{"method":"POST","type":"application/json","body":<sent text>}}.
                string answer = context.Request.Url.AbsolutePath == "/fail"
                    ? "server failed"
                    : new JObject { ["data"] = new JObject { ["method"] = context.Request.HttpMethod, ["type"] = context.Request.ContentType, ["body"] = body } }.ToString();
                // The status code must be set before anything is written, because the first write
                // sends the headers.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void GetReturnsTheBodyAlsoOnAnErrorStatusAndErrorWhereNobodyAnswers()
        {
            Assert.Equal("GET", (string)JObject.Parse(HttpRequest.GET(url + "1/"))["data"]["method"]);
            Assert.Equal("server failed", HttpRequest.GET(url + "fail"));
            // A freshly taken free port has no listener, so the connection itself fails.
            Assert.Equal("error", HttpRequest.GET($"http://127.0.0.1:{Setup.FreePort()}/1/"));
            Assert.Equal("server failed", HttpRequest.POST(url + "fail", new Dictionary<string, string> { ["a"] = "1" }));
            Assert.ThrowsAny<WebException>(() => HttpRequest.POST($"http://127.0.0.1:{Setup.FreePort()}/1/", null));
        }

        [Fact]
        public void HttpGetAndHttpPostExchangeJsonAsTheConnectionCommandDoes()
        {
            var http = new HttpRequest();
            JObject auth = (JObject)JToken.Parse(http.HttpGet(url + "api/auth?identity=1"));
            Assert.Equal("GET", auth["data"]["method"].ToString());

            string json = "{\"sign\":\"签名\",\"pcr\":\"1\"}";
            JObject echo = (JObject)JToken.Parse(http.HttpPost(url + "api/register", json));
            Assert.Equal("application/json", echo["data"]["type"].ToString());
            Assert.Equal(json, echo["data"]["body"].ToString());

            Assert.Equal("server failed", http.HttpPost(url + "fail", json));
            Assert.ThrowsAny<WebException>(() => http.HttpGet(url + "fail"));
            Assert.ThrowsAny<WebException>(() => http.HttpPost($"http://127.0.0.1:{Setup.FreePort()}/api/register", json));
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
