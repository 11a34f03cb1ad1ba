using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Newtonsoft.Json.Linq;
using Xunit;
using ZendeTo.Common;
using static ZendeTo.Tests.StatisticsTests;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Runs the service program as it is started, with the tests' backend as its http_proxy.
    /// </summary>
    public sealed class ServiceTests : IDisposable
    {
        private readonly Process _service;
        private readonly Process _product = Process.Start("sleep", "60");

        public ServiceTests()
        {
            Backend.Clear();
            SaveEvents(SavedEvent("Opened", 5));
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZendeTo.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["http_proxy"] = Backend.Proxy;
            _service = Process.Start(start);
            Assert.StartsWith("Listening", _service.StandardOutput.ReadLine());
        }

        private const int NoProcess = int.MaxValue;

        private static ICommandWatcher Connect() => new ChannelFactory<ICommandWatcher>(new NetTcpBinding(),
            Program.CommandWatcherAddress).CreateChannel();

        private static string ClosingEventName() => (string)JArray.Parse(Backend.Take(1).Single().Body).Last["Name"];

        [Fact]
        public void StartSendsTheLeftoverEventsFileAndDeletesIt()
        {
            Assert.Equal("Host Down", ClosingEventName());
            Assert.False(File.Exists(EventsFile));
        }

        [Fact]
        public void TerminationSendsTheSavedEventsBeforeProcessExitReturns()
        {
            Backend.Take(1);
            SaveEvents(SavedEvent("Opened", 5));
            var watcher = Connect();
            watcher.ProcessStart(_product.Id, "app");

            watcher.ProcessExit(_product.Id, true);

            Assert.False(File.Exists(EventsFile));
            Assert.Equal("Service Stopped Unexpectedly", ClosingEventName());
        }

        [Fact]
        public void AWatchedProcessThatEndsWithoutProcessExitHasTheSavedEventsSent()
        {
            Backend.Take(1);
            SaveEvents(SavedEvent("Opened", 5));
            var watcher = Connect();
            watcher.ProcessStart(_product.Id, "app");
            // two-way, so it returns after the start above has been handled
            watcher.ProcessExit(NoProcess, true);

            _product.Kill();

            Assert.Equal("Service Stopped Unexpectedly", ClosingEventName());
        }

        [Fact]
        public void NothingIsSentForANormalExitAnUnknownProcessOrAnExitWithoutStart()
        {
            Backend.Take(1);
            SaveEvents(SavedEvent("Opened", 5));
            var watcher = Connect();
            watcher.ProcessStart(NoProcess, "app");
            watcher.ProcessExit(_product.Id, true);
            watcher.ProcessStart(_product.Id, "app");

            watcher.ProcessExit(_product.Id, false);
            _product.Kill();

            Assert.Empty(Backend.Take(1, TimeSpan.FromSeconds(1)));
            Assert.True(File.Exists(EventsFile));
        }

        public void Dispose()
        {
            if (!_product.HasExited)
            {
                _product.Kill();
            }
            _service.StandardInput.WriteLine();
            _service.WaitForExit();
        }
    }
}
