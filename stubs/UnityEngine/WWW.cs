// Stand-in of the Unity engine, for running the game's scripts without Unity: WWW over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A GET, or a POST when a body is given; a coroutine that yields it waits until the request ends.</summary>
    public sealed class WWW : YieldInstruction
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task _request;
        string _text = "", _error;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) message.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            _request = Send(message);
        }

        async Task Send(HttpRequestMessage message)
        {
            try
            {
                using HttpResponseMessage response = await _client.SendAsync(message).ConfigureAwait(false);
                _text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { _error = e.InnerException?.Message ?? e.Message; }
        }

        public bool isDone { get { return _request.IsCompleted; } }
        public string text { get { _request.Wait(); return _text; } }
        public string error { get { _request.Wait(); return _error; } }
    }
}
