// Replacement of the BestHTTP client (not the real library): HTTPResponse, the status, headers
// and body of one answer received by HTTPRequest.Send().
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
    public sealed class HTTPResponse
    {
        private readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        internal HTTPResponse(HttpResponseMessage response)
        {
            StatusCode = (int)response.StatusCode;
            Message = response.ReasonPhrase ?? string.Empty;
            foreach (var header in response.Headers)
            {
                addHeaderValues(header.Key, header.Value);
            }
            foreach (var header in response.Content.Headers)
            {
                addHeaderValues(header.Key, header.Value);
            }
        }

        /// <summary>True for a 2xx status.</summary>
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;

        public int StatusCode { get; }

        /// <summary>The reason phrase of the status line.</summary>
        public string Message { get; }

        /// <summary>The whole body; null when it was handed to OnStreamingData instead.</summary>
        public byte[] Data { get; internal set; }

        /// <summary>Data decoded as UTF-8; null when Data is null.</summary>
        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);

        /// <summary>Case-insensitive; response and content headers alike.</summary>
        public bool HasHeader(string headerName)
        {
            return _headers.ContainsKey(headerName);
        }

        /// <summary>The header's first value, or null when the response has no such header.</summary>
        public string GetFirstHeaderValue(string name)
        {
            return _headers.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
        }

        private void addHeaderValues(string name, IEnumerable<string> values)
        {
            if (!_headers.TryGetValue(name, out var list))
            {
                list = new List<string>();
                _headers[name] = list;
            }
            list.AddRange(values);
        }
    }
}
