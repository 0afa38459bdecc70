// Part of the stand-in for the Unity engine, written for this project: runs the requests of WWW and
// UnityWebRequest on background tasks (HttpClient for http and https, the file system for file://
// URLs and plain paths) and finishes them on the main thread, in the frame loop after the Update
// phase, so that callbacks and coroutines resume there. Only loopback hosts are contacted; any
// other fails as a machine without network does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A WebRequestJob holds a request's settings, fixed before it starts, and its outcome, written
    /// by the background Run task: a response code, data and an http status, or a connectionError
    /// when no response came. Start stores the finish callback, launches Run with Task.Run and adds
    /// the job to s_Pending. Pump is hooked into the update event at module load; it takes
    /// completed jobs out of s_Pending under the lock, then calls each finish callback outside the
    /// lock and logs any exception it throws. Abort sets the aborted flag before cancelling, so a
    /// cancelled request reports "Request aborted" rather than "Request timeout". On engine reset,
    /// pending jobs are aborted and dropped, so their finish callbacks never run.
    /// </summary>
    internal sealed class WebRequestJob
    {
        // ---- the request, fixed when it starts ----
        public string url;
        public string method = "GET";
        public byte[] body;
        public string contentType;
        public readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        // ---- the outcome, set by the background task ----
        public long responseCode;
        public byte[] data;
        /// <summary>"404 Not Found" for an http error status; null otherwise.</summary>
        public string status;
        /// <summary>Why no response came (no network, refused, timeout, missing file...); null when one came.</summary>
        public string connectionError;
        public volatile bool aborted;

        internal readonly CancellationTokenSource cancel = new CancellationTokenSource();
        internal Task task;
        internal Action<WebRequestJob> finish;

        public void Abort()
        {
            aborted = true;
            try
            {
                cancel.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    internal static class WebRequests
    {
        /// <summary>The engine's text for a request that found no network.</summary>
        internal const string NoNetwork = "Cannot resolve destination host";

        private static readonly List<WebRequestJob> s_Pending = new List<WebRequestJob>();
        private static HttpClient s_Client;
        private static readonly object s_ClientLock = new object();

#pragma warning disable CA2255 // the stand-in hooks itself into the frame loop when loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Engine.OnUpdate += Pump;
            Engine.OnReset += Reset;
        }

        private static HttpClient Client
        {
            get
            {
                lock (s_ClientLock)
                {
                    if (s_Client == null)
                    {
                        HttpClientHandler handler = new HttpClientHandler
                        {
                            AllowAutoRedirect = true,
                            MaxAutomaticRedirections = 32,
                            UseCookies = false,
                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                        };
                        s_Client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                    }
                    return s_Client;
                }
            }
        }

        /// <summary>Starts the job on a background task; finish runs on the main thread once it is done.</summary>
        internal static void Start(WebRequestJob job, Action<WebRequestJob> finish)
        {
            job.finish = finish;
            job.task = Task.Run(() => Run(job));
            lock (s_Pending) s_Pending.Add(job);
        }

        /// <summary>In the frame loop: finishes the jobs whose task has ended.</summary>
        internal static void Pump()
        {
            List<WebRequestJob> done = new List<WebRequestJob>();
            lock (s_Pending)
            {
                for (int i = 0; i < s_Pending.Count; i++)
                {
                    if (s_Pending[i].task.IsCompleted)
                    {
                        done.Add(s_Pending[i]);
                        s_Pending.RemoveAt(i--);
                    }
                }
            }
            foreach (WebRequestJob job in done)
            {
                try
                {
                    job.finish(job);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Blocks until every started job's task has ended (they are finished by the next frame), or the time is up.</summary>
        internal static bool WaitAll(TimeSpan timeout)
        {
            Task[] tasks;
            lock (s_Pending)
            {
                tasks = s_Pending.ConvertAll(j => j.task).ToArray();
            }
            return tasks.Length == 0 || Task.WaitAll(tasks, timeout);
        }

        private static void Reset()
        {
            lock (s_Pending)
            {
                foreach (WebRequestJob job in s_Pending) job.Abort();
                s_Pending.Clear();
            }
        }

        // ---- the background part ----

        private static async Task Run(WebRequestJob job)
        {
            try
            {
                Uri uri;
                bool absolute = Uri.TryCreate(job.url, UriKind.Absolute, out uri);
                if (absolute && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    if (!EngineHost.MayContact(uri))
                    {
                        job.connectionError = NoNetwork;
                        return;
                    }
                    await RunHttp(job, uri).ConfigureAwait(false);
                }
                else if (absolute && uri.IsFile)
                {
                    RunFile(job, uri.LocalPath);
                }
                else if (!absolute || uri.Scheme.Length == 1)
                {
                    RunFile(job, job.url);
                }
                else
                {
                    job.connectionError = "Unsupported Protocol";
                }
            }
            catch (OperationCanceledException)
            {
                job.connectionError = job.aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                job.connectionError = e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) ? e.InnerException.Message : e.Message;
            }
            catch (Exception e)
            {
                job.connectionError = e.Message;
            }
        }

        private static void RunFile(WebRequestJob job, string path)
        {
            if (job.method != "GET" && job.method != "HEAD")
            {
                job.connectionError = "Cannot " + job.method + " to a local file";
                return;
            }
            if (!File.Exists(path))
            {
                job.connectionError = "Cannot connect to destination host: no file at " + path;
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            job.responseCode = 200;
            if (job.method == "HEAD") return;
            job.data = bytes;
        }

        private static async Task RunHttp(WebRequestJob job, Uri uri)
        {
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(job.cancel.Token))
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(job.method), uri))
                {
                    if (job.body != null)
                    {
                        message.Content = new ByteArrayContent(job.body);
                        if (!string.IsNullOrEmpty(job.contentType))
                        {
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", job.contentType);
                        }
                    }
                    foreach (KeyValuePair<string, string> h in job.headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        {
                            if (message.Content == null) message.Content = new ByteArrayContent(new byte[0]);
                            message.Content.Headers.Remove(h.Key);
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false))
                    {
                        job.responseCode = (int)response.StatusCode;
                        if (job.responseCode >= 400) job.status = job.responseCode + " " + response.ReasonPhrase;
                        job.data = await response.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                    }
                }
            }
        }

        // ---- text helpers ----

        internal static string Text(byte[] data)
        {
            if (data == null || data.Length == 0) return "";
            int skip = data.Length >= 3 && data[0] == 0xef && data[1] == 0xbb && data[2] == 0xbf ? 3 : 0;
            return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }
}
