// Replacement for UnityEngine.Networking.UnityWebRequest, which is not available here: a real GET of a
// file URL (read from disk) or an http URL (fetched with the request's headers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient s_httpClient = new HttpClient();

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public string GetRequestHeader(string name) => _headers.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// Gives the body as text; a failed request throws. A file URL ignores its query and a trailing slash.
        /// </summary>
        public async Task<string> SendWebRequest()
        {
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                return await File.ReadAllTextAsync(uri.LocalPath.TrimEnd('/'));
            }
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            foreach (var header in _headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using var response = await s_httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
