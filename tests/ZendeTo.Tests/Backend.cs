using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

// The tests share the backend, the events file and the service's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeTo.Tests
{
    /// <summary>
    /// The tests' own analytics backend: this process and the programs it starts reach it through
    /// http_proxy, and it records every request.
    /// </summary>
    public static class Backend
    {
        public const string Proxy = "http://127.0.0.1:47810";
        public const string EventsUrl = "http://staging-analytics.example/api/v1/events";
        public const string LifetimeUrl = "http://staging-analytics.example/api/v1/lifetime";
        private static readonly HttpListener Listener = new HttpListener();
        private static readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();

        static Backend()
        {
            Environment.SetEnvironmentVariable("http_proxy", Proxy);
            Listener.Prefixes.Add("http://+:47810/");
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public class Request
        {
            public string Url;
            public string Body;
        }

        /// <summary>
        /// Drops what earlier tests left.
        /// </summary>
        public static void Clear()
        {
            while (Requests.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// The next request to url, passing over others, or null when none comes within the wait.
        /// </summary>
        public static Request Take(string url, double seconds = 10)
        {
            while (Requests.TryTake(out var request, TimeSpan.FromSeconds(seconds)))
            {
                if (request.Url == url)
                {
                    return request;
                }
            }
            return null;
        }

        private static void Serve()
        {
            while (true)
            {
                var context = Listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Requests.Add(new Request { Url = context.Request.RawUrl, Body = reader.ReadToEnd() });
                }
                context.Response.Close();
            }
        }
    }
}
