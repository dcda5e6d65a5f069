// Stand-in for the Unity engine: UnityEngine.Networking. No network here: a request to a server fails as an unreachable
// host would (ConnectionError); a file:// URL is read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        internal virtual bool Receive(byte[] bytes) { m_Data = bytes; return true; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored in this stub, whereas Unity makes a texture that script
        /// can't read when it is false.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        internal override bool Receive(byte[] bytes)
        {
            m_Data = bytes;
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(bytes)) { error = "Failed to decode the image"; return false; }
            texture = t;
            return true;
        }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(_ => { request.Finish(); return true; }) { webRequest = request; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>
        /// This stub stores the timeout but never reads it, whereas Unity aborts a request that
        /// runs longer than this many seconds.
        /// </summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// This stub reports only 0 or 1, whereas Unity also reports fractions while data is still
        /// arriving.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = new StringBuilder();
            foreach (var kv in formFields) body.Append(body.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? ""));
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(body.ToString())));
            r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;

        /// <summary>Finishes on the next frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(this);

        internal void Finish()
        {
            if (isDone) return;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath)) { result = Result.ConnectionError; error = "Cannot connect to destination host"; return; }
                responseCode = 200;
                var ok = downloadHandler?.Receive(File.ReadAllBytes(uri.LocalPath)) ?? true;
                if (downloadHandler != null) downloadHandler.isDone = true;
                result = ok ? Result.Success : Result.DataProcessingError;
                error = ok ? null : downloadHandler.error;
                return;
            }
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
        }

        public void Abort() { if (!isDone) { result = Result.ConnectionError; error = "Request aborted"; } }
        public void Dispose() { downloadHandler?.Dispose(); uploadHandler?.Dispose(); }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture());
        /// <summary>
        /// This stub drops nonReadable and decodes as the one-argument overload does, whereas in
        /// Unity true gives a texture whose pixels script can't read.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
}
