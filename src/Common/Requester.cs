using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZendeTo.Common
{
    /// <summary>
    /// Posts the collected pairs form-encoded to one URL; each Send starts a new collection.
    /// </summary>
    public class Requester : IRequester
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();
        private readonly string _url;

        public Requester(string url)
        {
            _url = url;
        }

        public IRequester Add(string key, string value)
        {
            _pairs.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        public void Send()
        {
            var content = new FormUrlEncodedContent(_pairs);
            _pairs.Clear();
            try
            {
                // Waits for the response, so a report made just before the program ends still leaves.
                _httpClient.PostAsync(_url, content).Wait();
            }
            catch (Exception)
            {
                // swallow all as we only want to send statistics without interrupting the application
            }
        }
    }
}
