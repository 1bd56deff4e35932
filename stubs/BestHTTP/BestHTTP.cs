// Stand-in for the BestHTTP client (HTTPRequest, HTTPResponse, HTTPMethods, HTTPManager): requests go out
// through System.Net.Http; a finished request's callback runs on the main thread in HTTPManager.OnUpdate,
// which the library's own hidden object calls every frame (and the game calls while it flushes).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Sends each request on a thread-pool task, then queues the request with its response (null
    /// when sending or reading failed) in a concurrent queue; OnUpdate empties that queue on the
    /// main thread, so callbacks run in the order requests finished. Headers the request message
    /// refuses are tried on the body content instead, and are dropped when there is no body.
    /// </summary>
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        readonly Uri mUri;
        readonly HTTPMethods mMethod;
        readonly OnRequestFinishedDelegate mCallback;
        readonly List<KeyValuePair<string, string>> mHeaders = new List<KeyValuePair<string, string>>();

        public byte[] RawData { get; set; }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            mUri = uri;
            mMethod = method;
            mCallback = callback;
        }

        public void AddHeader(string name, string value) => mHeaders.Add(new KeyValuePair<string, string>(name, value));

        public HTTPRequest Send()
        {
            HTTPManager.Send(this);
            return this;
        }

        internal HttpRequestMessage ToMessage()
        {
            HttpRequestMessage m = new HttpRequestMessage(new HttpMethod(mMethod.ToString().ToUpperInvariant()), mUri);
            if (RawData != null) m.Content = new ByteArrayContent(RawData);
            foreach (KeyValuePair<string, string> h in mHeaders)
                if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value)) m.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            return m;
        }

        internal void Finish(HTTPResponse response) => mCallback?.Invoke(this, response);
    }

    public class HTTPResponse
    {
        public int StatusCode { get; }
        public byte[] Data { get; }
        public string DataAsText => Encoding.UTF8.GetString(Data);

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }
    }

    public static class HTTPManager
    {
        static readonly HttpClient sClient = new HttpClient();
        static readonly ConcurrentQueue<(HTTPRequest, HTTPResponse)> sFinished = new ConcurrentQueue<(HTTPRequest, HTTPResponse)>();
        static HTTPUpdateDelegator sDelegator;

        /// <summary>No reply at all (refused, unreachable) gives a null response.</summary>
        internal static void Send(HTTPRequest request)
        {
            if (sDelegator == null)
            {
                GameObject go = new GameObject("HTTP Update Delegator");
                UnityEngine.Object.DontDestroyOnLoad(go);
                sDelegator = go.AddComponent<HTTPUpdateDelegator>();
            }
            HttpRequestMessage message = request.ToMessage();
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using (HttpResponseMessage r = await sClient.SendAsync(message))
                        response = new HTTPResponse((int)r.StatusCode, await r.Content.ReadAsByteArrayAsync());
                }
                catch (Exception) { }
                finally { message.Dispose(); }
                sFinished.Enqueue((request, response));
            });
        }

        /// <summary>Runs the callbacks of the requests finished so far, on the calling (main) thread.</summary>
        public static void OnUpdate()
        {
            while (sFinished.TryDequeue(out var done)) done.Item1.Finish(done.Item2);
        }
    }

    /// <summary>The library's hidden object: calls HTTPManager.OnUpdate every frame.</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        void Update() => HTTPManager.OnUpdate();
    }
}
