using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ZendeTo.Statistics
{
    /// <summary>
    /// Sends a batch of JSON analytics events to the analytics backend.
    /// </summary>
    public interface IProductAnalyticsSender
    {
        void SendEvents(IEnumerable<JObject> events);
    }
}
