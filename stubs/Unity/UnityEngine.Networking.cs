// Stand-in for Unity's UnityEngine.Networking: the request is sent synchronously with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success = 1, ConnectionError, ProtocolError }

        static readonly HttpClient cliente = new HttpClient();
        readonly List<KeyValuePair<string, string>> cabeceras = new List<KeyValuePair<string, string>>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => cabeceras.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                foreach (var h in cabeceras)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (msg.Content != null) msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    }
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (var resp = cliente.SendAsync(msg).GetAwaiter().GetResult())
                {
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (resp.IsSuccessStatusCode) result = Result.Success;
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            // The request has already finished when this returns, and the operation is an empty
            // object; Unity returns an operation that completes later and can be yielded on.
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Empty in this stub; UnityWebRequest.Dispose frees its native request and, by default,
        /// its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
