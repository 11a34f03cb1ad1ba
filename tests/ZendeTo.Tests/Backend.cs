using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        public static void Clear() => Take(int.MaxValue, TimeSpan.Zero);

        /// <summary>
        /// Waits for count requests, fewer when no more come within the wait.
        /// </summary>
        public static List<Request> Take(int count, TimeSpan wait)
        {
            var taken = new List<Request>();
            while (taken.Count < count && Requests.TryTake(out var request, wait))
            {
                taken.Add(request);
            }
            return taken;
        }

        public static List<Request> Take(int count) => Take(count, TimeSpan.FromSeconds(10));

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
