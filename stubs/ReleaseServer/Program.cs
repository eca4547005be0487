/*
 * Stand-in for the release server that UpdateCheck asks. It answers any path under /api/ with the
 * latest release as JSON {"tag_name": "<tag>"}, and any other path with a plain release page.
 * Usage: mono ReleaseServer.exe <port> <tag>
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Text;

namespace ReleaseServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving release " + args[1] + " on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                bool api = context.Request.Url.AbsolutePath.StartsWith("/api/");
                string body = api ? new JObject { ["tag_name"] = args[1] }.ToString() : "<html><body><h1>Release " + args[1] + "</h1></body></html>";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = api ? "application/json" : "text/html";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
