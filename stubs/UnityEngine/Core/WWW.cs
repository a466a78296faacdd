// Stand-in for the Unity engine (UnityEngine.WWW): a real HTTP GET through HttpClient; a coroutine yielding it waits until it is done.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] body = new byte[0];
        string errorText;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(Fetch);
        }

        async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, cancel.Token))
                {
                    body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) errorText = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                errorText = e.InnerException?.Message ?? e.Message;
            }
            finally { done = true; }
        }

        public string url { get; }
        public bool isDone => done;
        // Unity: null while running or on success, the failure otherwise (an HTTP error status counts).
        public string error => done ? errorText : null;
        public byte[] bytes => done ? body : new byte[0];
        public string text => done ? Encoding.UTF8.GetString(body) : "";

        public override bool keepWaiting => !done;

        // Aborts a request still running.
        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }
}
