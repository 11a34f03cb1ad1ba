using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Tools;
using Newtonsoft.Json.Linq;
using Xunit;
using ZendeTo.Common;
using ZendeTo.Statistics;

namespace ZendeTo.Tests
{
    public class StatisticsTests
    {
        public static readonly string EventsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Dravoto", "DravotoVideoConverter", "funnel_events.log");

        public static string[] SaveEvents(params JObject[] events)
        {
            var lines = events.Select(e => Convert.ToBase64String(Encoding.UTF8.GetBytes(e.ToString()))).ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(EventsFile));
            File.WriteAllLines(EventsFile, lines);
            return lines;
        }

        public static JObject SavedEvent(string name, long elapsedTime) => JObject.FromObject(
            (FunnelEvent)FunnelEventBuilder.Create("user", "session", "app").WithName(name).WithLabel("label")
                .WithElapsedTime(elapsedTime).WithParameters(new { size = 3 }, 2));

        [Fact]
        public void SendsEventsToTheStagingBackendInBatchesOf40()
        {
            Backend.Clear();
            var events = Enumerable.Range(0, 85).Select(i => new JObject { ["n"] = i, ["empty"] = null });

            new ProductAnalyticsSender(new EnvironmentProvider(), new Slicer()).SendEvents(events.ToList());

            var batches = Backend.Take(3).OrderBy(r => (int)JArray.Parse(r.Body)[0]["n"]).ToList();
            Assert.All(batches, r => Assert.Equal("http://staging-analytics.example/api/v1/events", r.Url));
            Assert.Equal(new[] { 40, 40, 5 }, batches.Select(r => JArray.Parse(r.Body).Count));
            Assert.Equal(Enumerable.Range(0, 85), batches.SelectMany(r => JArray.Parse(r.Body)).Select(e => (int)e["n"]));
            Assert.Contains("\"empty\":null", batches[0].Body);
        }

        [Fact]
        public void ServiceStartSendsTheSavedEventsWithAHostDownEventOnceAndDeletesTheFile()
        {
            Backend.Clear();
            var saved = new[] { SavedEvent("Opened", 5), SavedEvent("Converted", 9) };
            saved[1]["UserId"] = "last user";
            SaveEvents(saved);
            var sender = new ProductAnalyticsSender(new EnvironmentProvider(), new Slicer());

            new FunnelEventsLogProcessor(sender, new CommandWatcher(), new FileSystem()).HandleServiceStarted();

            var sent = JArray.Parse(Backend.Take(1).Single().Body);
            Assert.Equal(saved, sent.Take(2), JToken.EqualityComparer);
            var closing = JObject.FromObject(new FunnelEvent("last user", "session", "app", "Host Down", "", 10, 1, null));
            Assert.Equal(closing, sent[2], JToken.EqualityComparer);
            Assert.Equal(3, sent.Count);
            Assert.False(File.Exists(EventsFile));
            Assert.Empty(Backend.Take(1, TimeSpan.FromSeconds(1)));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not Base64!")]
        [InlineData("")]
        public void NothingIsSentForAMissingEmptyOrBrokenFileAndTheFileIsDeleted(string content)
        {
            File.Delete(EventsFile);
            if (content != null)
            {
                SaveEvents();
                File.WriteAllText(EventsFile, content);
            }
            var sender = new RecordingSender();

            new FunnelEventsLogProcessor(sender, new CommandWatcher(), new FileSystem()).HandleServiceStarted();

            Assert.Empty(sender.Sent);
            Assert.False(File.Exists(EventsFile));
        }

        [Fact]
        public void BuilderPutsEveryFieldInItsPlace()
        {
            var parameters = new object();
            var builder = FunnelEventBuilder.Create("user", "session", "app").WithName("name").WithLabel("label")
                .WithElapsedTime(7).WithParameters(new object(), 3).WithParameters(parameters);

            FunnelEvent built = builder;

            Assert.Equal(new object[] { "user", "session", "app", "name", "label", 7L, 1, parameters },
                new[] { built.UserId, built.SessionId, built.Application, built.Name, built.Label, built.ElapsedTime,
                    built.ParametersVersion, built.Parameters });
        }

        [Fact]
        public void LifetimeReportsSendTheVersionAndTheLaunchState()
        {
            var requester = new RecordingRequester();
            var sender = new LifetimeInfoSender(requester);

            sender.ProcessStart("1.2");
            sender.ProcessFinish("1.2");
            sender.ProcessFail("1.2");

            Assert.Equal(new[]
            {
                "ProgramVersion=1.2&launch_state=Start",
                "ProgramVersion=1.2&launch_state=Finish",
                "ProgramVersion=1.2&launch_state=Fail"
            }, requester.Sent);
        }

        private class RecordingSender : IProductAnalyticsSender
        {
            public List<JObject> Sent = new List<JObject>();

            public void SendEvents(IEnumerable<JObject> events) => Sent.AddRange(events);
        }

        private class RecordingRequester : IRequester
        {
            private readonly List<string> _pairs = new List<string>();
            public List<string> Sent = new List<string>();

            public IRequester Add(string key, string value)
            {
                _pairs.Add(key + "=" + value);
                return this;
            }

            public void Send()
            {
                Sent.Add(string.Join("&", _pairs));
                _pairs.Clear();
            }
        }
    }
}
