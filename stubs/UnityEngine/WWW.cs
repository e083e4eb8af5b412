// Stand-in for the Unity engine's WWW: a real HTTP GET (or POST with a form) through HttpClient.
// Setting RUNNER_HOST_MAP ("config.example=127.0.0.1:5123;ranking-api.example=127.0.0.1:5123") sends those hosts to this machine
// over plain http; any other host fails at once, as it does with no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
    }

    public class WWW : IDisposable
    {
        /// <summary>
        /// The requests get a 10-second timeout here.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task _task;
        byte[] _bytes;
        string _error;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            HttpContent content = form == null ? null : new FormUrlEncodedContent(form.fields);
            _task = Fetch(url, content);
        }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var content = new ByteArrayContent(postData ?? new byte[0]);
            if (headers != null)
                foreach (var h in headers) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            _task = Fetch(url, content);
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        /// <summary>
        /// progress only ever reads 0 or 1, never a fraction as it does in Unity.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        /// <summary>
        /// error, bytes and text block for up to 15 seconds until the request ends; Unity's WWW
        /// never blocks on these.
        /// </summary>
        public string error { get { Wait(); return _error; } }
        public byte[] bytes { get { Wait(); return _bytes ?? new byte[0]; } }
        public string text { get { Wait(); return _bytes == null ? "" : Encoding.UTF8.GetString(_bytes); } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (_error == null && bytes.Length > 0) t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>A coroutine that yields this waits for it: the answer is awaited so that runs repeat.</summary>
        internal void Wait() { try { _task.Wait(TimeSpan.FromSeconds(15)); } catch (AggregateException) { } }

        static string MapUrl(string url)
        {
            var uri = new Uri(url);
            string map = Environment.GetEnvironmentVariable("RUNNER_HOST_MAP") ?? "";
            foreach (string entry in map.Split(';').Where(e => e.Contains("=")))
            {
                string[] kv = entry.Split('=');
                if (kv[0].Trim() == uri.Host) return "http://" + kv[1].Trim() + uri.PathAndQuery;
            }
            return null;
        }

        async Task Fetch(string url, HttpContent content)
        {
            try
            {
                string target = MapUrl(url);
                if (target == null) { _error = "Could not resolve host: " + new Uri(url).Host; return; }
                HttpResponseMessage response = content == null ? await Client.GetAsync(target) : await Client.PostAsync(target, content);
                _bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { _error = e.Message; }
        }

        /// <summary>
        /// Dispose does nothing here; Unity's aborts the download and frees it.
        /// </summary>
        public void Dispose() { }
    }
}
