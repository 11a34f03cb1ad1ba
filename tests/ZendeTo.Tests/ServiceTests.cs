/*
 * Runs the built service under mono against the tests' backend and drives its watcher through a
 * WCF channel. The constructor saves two events, starts the service and waits for its ready line,
 * so each test begins after the start-up send. A sleeping process stands in as the watched
 * product. Dispose kills that process and stops the service with a line on its stdin, so a second
 * call does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Newtonsoft.Json.Linq;
using Xunit;
using ZendeTo.Common;
using ZendeTo.Statistics;
using static ZendeTo.Tests.StatisticsTests;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Runs the service program as it is started, with the tests' backend as its http_proxy.
    /// </summary>
    public sealed class ServiceTests : IDisposable
    {
        /// <summary>
        /// An id that is expected to match no running process. ProcessStart then returns without
        /// watching it, and StopWatching finds nothing to remove.
        /// </summary>
        private const int NoProcess = int.MaxValue;
        private readonly Process _service;
        /// <summary>
        /// Its Exited event fires when a test kills it.
        /// </summary>
        private readonly Process _product = Process.Start("sleep", "60");
        private readonly JObject[] _saved = { SavedEvent("Opened", 5), SavedEvent("Converted", 9) };

        public ServiceTests()
        {
            Backend.Clear();
            // The start-up test expects the closing event to carry this user, which is the user of
            // the last saved event.
            _saved[1]["UserId"] = "last user";
            SaveEvents(_saved);
            _service = StartService();
            Assert.StartsWith("Listening", _service.StandardOutput.ReadLine());
        }

        private static Process StartService()
        {
            // Stdin is redirected so Dispose can press Enter. Stdout is redirected so the ready
            // line can be read.
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZendeTo.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["http_proxy"] = Backend.Proxy;
            return Process.Start(start);
        }

        /// <summary>
        /// Passes over the start's own send, saves events anew and has the service watch the product.
        /// </summary>
        private ICommandWatcher WatchProduct()
        {
            // Consumes the start-up send so that later reads see only this test's sends. It then
            // saves a file for a failure to send.
            ClosingEventName();
            SaveEvents(SavedEvent("Opened", 5));
            var watcher = new ChannelFactory<ICommandWatcher>(new NetTcpBinding(), Program.CommandWatcherAddress)
                .CreateChannel();
            watcher.ProcessStart(_product.Id, "app");
            return watcher;
        }

        /// <summary>
        /// The closing event is the last element of a sent batch.
        /// </summary>
        private static string ClosingEventName() => (string)JArray.Parse(Backend.Take(Backend.EventsUrl).Body).Last["Name"];

        [Fact]
        public void StartSendsTheLeftoverEventsWithAHostDownEventOnceAndDeletesTheFile()
        {
            var sent = JArray.Parse(Backend.Take(Backend.EventsUrl).Body);

            var closing = new FunnelEvent("last user", "session", "app", "Host Down", "", 10, 1, null);
            // The saved events followed by the closing event, compared as JSON.
            Assert.Equal(_saved.Append(JObject.FromObject(closing)), sent, JToken.EqualityComparer);
            Assert.False(File.Exists(EventsFile));
            // No second send within a second shows that the start sends only once.
            Assert.Null(Backend.Take(Backend.EventsUrl, 1));
        }

        [Fact]
        public void TerminationSendsTheSavedEventsBeforeProcessExitReturns()
        {
            var watcher = WatchProduct();

            // The product was watched, so StopWatching returns true and termination raises the
            // failure.
            watcher.ProcessExit(_product.Id, true);

            Assert.False(File.Exists(EventsFile));
            Assert.Equal("Service Stopped Unexpectedly", ClosingEventName());
        }

        [Fact]
        public void AWatchedProcessThatEndsWithoutProcessExitHasTheSavedEventsSent()
        {
            var watcher = WatchProduct();
            // two-way, so it returns after the start above has been handled
            watcher.ProcessExit(NoProcess, true);

            // No ProcessExit removed the product, so its Exited handler still finds it watched.
            _product.Kill();

            Assert.Equal("Service Stopped Unexpectedly", ClosingEventName());
        }

        [Fact]
        public void NothingIsSentForANormalExitAnUnknownProcessOrAnExitWithoutStart()
        {
            var watcher = WatchProduct();
            // GetProcessById throws for this id, so nothing is watched and the following exit
            // removes nothing.
            watcher.ProcessStart(NoProcess, "app");
            watcher.ProcessExit(NoProcess, true);

            // A normal exit stops the watch. The later Exited handler then finds nothing and
            // raises no failure.
            watcher.ProcessExit(_product.Id, false);
            _product.Kill();

            Assert.Null(Backend.Take(Backend.EventsUrl, 1));
            Assert.True(File.Exists(EventsFile));
        }

        [Fact]
        public void ReportsStartFinishAndFailWhenThePortIsTaken()
        {
            var second = StartService();
            // The second service fails at Open and exits without printing the ready line.
            Assert.Null(second.StandardOutput.ReadLine());
            second.WaitForExit();
            // Stops the first service so that its Finish is posted.
            Dispose();

            var version = "ProgramVersion=" + typeof(Program).Assembly.GetName().Version + "&launch_state=";
            // The expected order is the first start, the second start, the second's failure and
            // then the first's finish.
            Assert.Equal(new[] { version + "Start", version + "Start", version + "Fail", version + "Finish" },
                new[] { 0, 1, 2, 3 }.Select(_ => Backend.Take(Backend.LifetimeUrl).Body));
        }

        public void Dispose()
        {
            if (!_product.HasExited)
            {
                _product.Kill();
            }
            if (!_service.HasExited)
            {
                _service.StandardInput.WriteLine();
                _service.WaitForExit();
            }
        }
    }
}
