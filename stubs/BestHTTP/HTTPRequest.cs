// Replacement of the BestHTTP client (not the real library): HTTPRequest over one shared
// System.Net.Http.HttpClient. Send() performs the request synchronously and calls
// OnUploadProgress, OnStreamingData and the finished callback on the calling thread before it
// returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    public delegate bool OnStreamingDataDelegate(HTTPRequest req, HTTPResponse resp, byte[] dataFragment, int dataFragmentLength);

    public delegate void OnUploadProgressDelegate(HTTPRequest request, long uploaded, long length);

    public enum HTTPMethods
    {
        Get,
        Post,
        Delete
    }

    public enum HTTPRequestStates
    {
        Initial,
        Finished,
        Error
    }

    public sealed class HTTPRequest
    {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        private readonly Uri _uri;
        private readonly HTTPMethods _method = HTTPMethods.Get;
        private readonly OnRequestFinishedDelegate _callback;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _callback = callback;
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _method = methodType;
            _callback = callback;
        }

        /// <summary>Largest piece of the body handed to OnStreamingData at once (default 4096).</summary>
        public int StreamFragmentSize { get; set; } = 4096;

        /// <summary>Kept for the callers; the replacement has no cache.</summary>
        public bool DisableCache { get; set; }

        /// <summary>Sent as the body; not disposed here (the caller's callback does that).</summary>
        public Stream UploadStream { get; set; }

        /// <summary>Sent as the body when there is no UploadStream.</summary>
        public byte[] RawData { get; set; }

        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;

        /// <summary>The transport error when State is Error.</summary>
        public Exception Exception { get; private set; }

        /// <summary>When it has subscribers, the body is handed over in fragments and the response's Data stays null.</summary>
        public event OnStreamingDataDelegate OnStreamingData;

        /// <summary>Called after each piece of UploadStream is sent, with the bytes sent so far and the stream's length.</summary>
        public event OnUploadProgressDelegate OnUploadProgress;

        /// <summary>Adds a value to the header (a header may have several).</summary>
        public void AddHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Replaces every value of the header with this one.</summary>
        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Performs the request, then calls the callback: with the response when one arrived
        /// (State Finished), with null on a transport error (State Error, Exception set).
        /// Everything happens before this returns.
        /// </summary>
        public HTTPRequest Send()
        {
            Exception = null;
            HTTPResponse response = null;
            try
            {
                response = perform();
                State = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e;
                State = HTTPRequestStates.Error;
            }

            _callback?.Invoke(this, State == HTTPRequestStates.Finished ? response : null);
            return this;
        }

        private HTTPResponse perform()
        {
            var message = new HttpRequestMessage(toHttpMethod(), _uri);
            if (UploadStream != null)
            {
                message.Content = new UploadContent(this);
            }
            else if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            foreach (var header in _headers)
            {
                // Content headers (Content-Type...) are refused by the request's own headers and
                // go on the content instead.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            // The message is not disposed: that would dispose UploadStream, which the caller owns.
            using (var httpResponse = _client.Send(message, HttpCompletionOption.ResponseHeadersRead))
            {
                var response = new HTTPResponse(httpResponse);
                using (var body = httpResponse.Content.ReadAsStream())
                {
                    var streaming = OnStreamingData;
                    if (streaming != null)
                    {
                        streamBody(body, response, streaming);
                    }
                    else
                    {
                        using (var memory = new MemoryStream())
                        {
                            body.CopyTo(memory);
                            response.Data = memory.ToArray();
                        }
                    }
                }
                return response;
            }
        }

        private void streamBody(Stream body, HTTPResponse response, OnStreamingDataDelegate streaming)
        {
            var size = StreamFragmentSize > 0 ? StreamFragmentSize : 4096;
            var buffer = new byte[size];
            while (true)
            {
                // Fill a whole fragment unless the body ends first.
                int filled = 0;
                int read;
                while (filled < size && (read = body.Read(buffer, filled, size - filled)) > 0)
                {
                    filled += read;
                }
                if (filled == 0)
                {
                    return;
                }
                // False means the handler keeps the array, so the next fragment gets a new one.
                if (!streaming(this, response, buffer, filled))
                {
                    buffer = new byte[size];
                }
                if (filled < size)
                {
                    return;
                }
            }
        }

        private HttpMethod toHttpMethod()
        {
            switch (_method)
            {
                case HTTPMethods.Post:
                    return HttpMethod.Post;
                case HTTPMethods.Delete:
                    return HttpMethod.Delete;
                default:
                    return HttpMethod.Get;
            }
        }

        /// <summary>UploadStream as the body, read and sent in pieces of 4096 bytes.</summary>
        private sealed class UploadContent : HttpContent
        {
            private readonly HTTPRequest _request;

            public UploadContent(HTTPRequest request)
            {
                _request = request;
            }

            protected override void SerializeToStream(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                var buffer = new byte[4096];
                long uploaded = 0;
                int read;
                while ((read = _request.UploadStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, read);
                    uploaded += read;
                    _request.OnUploadProgress?.Invoke(_request, uploaded, _request.UploadStream.Length);
                }
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                SerializeToStream(stream, context, CancellationToken.None);
                return Task.CompletedTask;
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _request.UploadStream.Length;
                return true;
            }
        }
    }
}
