// Stand-in for the analytics backend, a server that cannot be had here. It listens on the port
// given as its argument, prints each request it receives (method, URL, body) on one line and
// answers 200. The service reaches it through http_proxy=http://127.0.0.1:PORT.
using System;
using System.IO;
using System.Net;

namespace AnalyticsBackend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Analytics backend stand-in listening on port " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " " + reader.ReadToEnd());
                }
                context.Response.Close();
            }
        }
    }
}
