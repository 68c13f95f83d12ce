/*
 * Wraps HttpWebRequest for plain HTTP calls that return the response body as a string. The
 * instance methods HttpGet and HttpPost send a GET or a JSON POST, while the static GET and POST
 * send a GET or a form-encoded POST with no timeout. They differ in failure handling: HttpPost,
 * GET and POST return the server's body for error statuses that carry a response, and HttpGet lets
 * every exception reach the caller. GET also turns any unreadable response into the text "error".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

namespace SELNEDOR.Utils
{
    public class HttpRequest
    {

        public  string HttpGet(String Url)
        {
            WebRequest request = WebRequest.Create(Url);
            // An error status surfaces as a WebException from GetResponse, which is not caught
            // here, so only successful bodies are returned.
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            // The body is decoded as UTF-8 whatever charset the response declares.
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string responseFromServer = reader.ReadToEnd();
            response.Close();
            return responseFromServer;
        }

        public  string HttpPost(String Url, string jsonParas)
        {
            //创建一个HTTP请求  
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            //Post请求方式  
            request.Method = "POST";
            //内容类型
            request.ContentType = "application/json";

            byte[] payload;
            //将字符串转化为字节  
            payload = System.Text.Encoding.UTF8.GetBytes(jsonParas);
            //设置请求的ContentLength    
            request.ContentLength = payload.Length;
            //发送请求，获得请求流 
            Stream writer;
            // A failure to reach the server is written to the console and then rethrown unchanged.
            try
            {
                writer = request.GetRequestStream();//获取用于写入请求数据的Stream对象
            }
            catch (Exception)
            {
                Console.Write("连接服务器失败!");
                throw;
            }
            //将请求参数写入流
            writer.Write(payload, 0, payload.Length);
            writer.Close();//关闭请求流
            HttpWebResponse response;
            try
            {
                //获得响应流
                response = (HttpWebResponse)request.GetResponse();

            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses still carry a response, so the server's error body is returned
                // like a normal one. A failure with no response is thrown to the caller.
                response = ex.Response as HttpWebResponse;
            }

            Stream s = response.GetResponseStream();
            // A StreamReader given no encoding reads UTF-8 by default and detects a byte order
            // mark if one is present.
            StreamReader sRead = new StreamReader(s);
            string postContent = sRead.ReadToEnd();
            sRead.Close();

            return postContent;//返回Post请求后的结果
        }

        /// <summary>
        /// GET请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GET(string url)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;

            req.Method = "GET";
            // With an infinite timeout the calling thread waits for the server as long as it
            // takes.
            req.Timeout = System.Threading.Timeout.Infinite;
            HttpWebResponse rsp;

            try
            {
                rsp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex)
            {
                // Any WebException is caught here. When it carries no response, rsp becomes null,
                // and the dereference below lands in the catch that returns "error".
                rsp = (HttpWebResponse)ex.Response;
            }
            try
            {
                StreamReader reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8);
                string content = reader.ReadToEnd();
                rsp.Close();
                return content;

            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string POST(string url, Dictionary<string, string> param)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = "POST";
            req.Timeout = System.Threading.Timeout.Infinite;
            req.ContentType = "application/x-www-form-urlencoded";
            HttpWebResponse rsp;
            // With null or empty param no body is written, and the POST goes out with no content.
            if (param != null && param.Count > 0)
            {
                StringBuilder buffer = new StringBuilder();
                int i = 0;
                // Pairs are joined as key=value separated by &, with keys and values written as
                // given; {a:1, b:2} gives "a=1&b=2".
                foreach (string key in param.Keys)
                {
                    if (i > 0)
                    {
                        buffer.AppendFormat("&{0}={1}", key, param[key]);
                    }
                    else
                    {
                        buffer.AppendFormat("{0}={1}", key, param[key]);
                    }
                    i++;
                }
                byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }


            try
            {
                rsp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                rsp = (HttpWebResponse)ex.Response;
            }

            StreamReader reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8);
            string content = reader.ReadToEnd();
            rsp.Close();
            return content;
        }
    }
}
