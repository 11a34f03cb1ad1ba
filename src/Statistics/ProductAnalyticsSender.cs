/*
 * Posts analytics events as JSON arrays in batches of 40. The production or staging endpoint is
 * chosen once, at construction, from the environment provider. Exceptions are swallowed so that
 * statistics never interrupt the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Common.Tools;
using ZendeTo.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZendeTo.Statistics
{
    public class ProductAnalyticsSender : IProductAnalyticsSender
    {
        /// <summary>
        /// For example, 95 events become three posts of 40, 40 and 15 events.
        /// </summary>
        private const int EventsChunkSize = 40;

        private readonly ISlicer _slicer;
        /// <summary>
        /// One client is created per sender and reused for every post.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly string _analyticsBackendUrl;

        public ProductAnalyticsSender(IEnvironmentProvider environmentProvider, ISlicer slicer)
        {
            _slicer = slicer;
            _analyticsBackendUrl = environmentProvider.GetEnvironment().IsProduction()
                ? "https://analytics.example/api/v1/events"
                : "http://staging-analytics.example/api/v1/events";
        }

        public void SendEvents(IEnumerable<JObject> events)
        {
            try
            {
                // Properties with null values are written out rather than dropped.
                var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include };
                foreach (var eventsChunk in _slicer.Slice(events, EventsChunkSize))
                {
                    var serializedEvents = JsonConvert.SerializeObject(eventsChunk, jsonSerializerSettings);
                    _httpClient.PostAsync(_analyticsBackendUrl, new StringContent(serializedEvents));
                }
            }
            catch (Exception)
            {
                // swallow all as we only want to save statistics without interrupting the application
            }
        }
    }
}
