using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Valrotra.XamSupport.Interfaces;

namespace Valrotra.XamSupport.Rest
{
    /// <summary>
    /// JSON calls over a shared HttpClient. The address is baseUrl joined to url. With an auth
    /// service the token goes as a Bearer header, and a 401 answer raises its auth error. A non
    /// empty apiVersion goes in the "api-version" header.
    /// </summary>
    public static class RestHelpers
    {
        /// <summary>
        /// Returns the answer read as T, or default(T) when the call fails in any way.
        /// </summary>
        public static async Task<T> Get<T>(HttpClient client, string baseUrl, string url, string apiVersion, IAuthService authService)
        {
            try
            {
                using (var request = CreateRequest(HttpMethod.Get, baseUrl, url, apiVersion, authService))
                using (var response = await client.SendAsync(request))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        authService?.RaiseAuthError();
                        return default(T);
                    }

                    if (!response.IsSuccessStatusCode)
                        return default(T);

                    var contents = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<T>(contents);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Posts body as JSON and reads the answer as the type of template.
        /// </summary>
        public static Task<RestResponse<T>> Post<T>(HttpClient client, string baseUrl, string url, IAuthService authService,
            object body, T template, string apiVersion)
        {
            return Post(client, baseUrl, url, authService, null, body, template, apiVersion);
        }

        /// <summary>
        /// Posts body as JSON, reporting the bytes sent through progress, and reads the answer as
        /// the type of template. With T string the answer is kept as it came.
        /// </summary>
        public static async Task<RestResponse<T>> Post<T>(HttpClient client, string baseUrl, string url, IAuthService authService,
            IProgress<DownloadBytesProgress> progress, object body, T template, string apiVersion)
        {
            var result = new RestResponse<T>();
            try
            {
                using (var request = CreateRequest(HttpMethod.Post, baseUrl, url, apiVersion, authService))
                {
                    request.Content = CreateContent(body, progress);

                    using (var response = await client.SendAsync(request))
                    {
                        result.HttpResponseCode = (int)response.StatusCode;
                        result.ResponseSuccess = response.IsSuccessStatusCode;

                        var contents = await response.Content.ReadAsStringAsync();
                        result.ResponseContents = ReadContents<T>(contents);

                        if (!response.IsSuccessStatusCode)
                            result.ErrorMessage = ReadErrorMessage(contents);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                            authService?.RaiseAuthError();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResponseSuccess = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Posts body as JSON (nothing when body is null); true when the server answers with a
        /// success status.
        /// </summary>
        public static async Task<bool> Post(HttpClient client, string baseUrl, string url, IAuthService authService,
            object body, string apiVersion)
        {
            try
            {
                using (var request = CreateRequest(HttpMethod.Post, baseUrl, url, apiVersion, authService))
                {
                    request.Content = CreateContent(body, null);

                    using (var response = await client.SendAsync(request))
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                            authService?.RaiseAuthError();

                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The query string of the object's public properties that are not null, names and values
        /// escaped and joined with "&amp;". Dates are written as yyyy-MM-ddTHH:mm:ss, numbers
        /// with the invariant culture.
        /// </summary>
        public static string GetUrlString(this object obj)
        {
            var parameters = new List<string>();

            foreach (var property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead)
                    continue;

                var value = property.GetValue(obj);
                if (value == null)
                    continue;

                string text;
                if (value is DateTime)
                    text = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                else
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);

                parameters.Add(Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(text));
            }

            return string.Join("&", parameters);
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string baseUrl, string url, string apiVersion, IAuthService authService)
        {
            var request = new HttpRequestMessage(method, new Uri(baseUrl.TrimEnd('/') + "/" + url.TrimStart('/')));

            if (!string.IsNullOrEmpty(apiVersion))
                request.Headers.Add("api-version", apiVersion);

            if (authService != null && !string.IsNullOrWhiteSpace(authService.AuthToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authService.AuthToken);

            return request;
        }

        private static HttpContent CreateContent(object body, IProgress<DownloadBytesProgress> progress)
        {
            var data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));

            HttpContent content;
            if (progress == null)
                content = new ByteArrayContent(data);
            else
                content = new ProgressContent(data, progress);

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            return content;
        }

        private static T ReadContents<T>(string contents)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)contents;

            return JsonConvert.DeserializeObject<T>(contents,
                new JsonSerializerSettings { Error = (sender, e) => { e.ErrorContext.Handled = true; } });
        }

        private static string ReadErrorMessage(string contents)
        {
            var errorSchema = new { Message = "" };
            var error = JsonConvert.DeserializeAnonymousType(contents, errorSchema,
                new JsonSerializerSettings { Error = (sender, e) => { e.ErrorContext.Handled = true; } });
            return error?.Message;
        }

        /// <summary>
        /// Request body sent in blocks, reporting after each block how many bytes are out.
        /// </summary>
        private class ProgressContent : HttpContent
        {
            private const int BlockSize = 16 * 1024;

            private readonly byte[] _Data;
            private readonly IProgress<DownloadBytesProgress> _Progress;

            public ProgressContent(byte[] data, IProgress<DownloadBytesProgress> progress)
            {
                _Data = data;
                _Progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var sent = 0;
                while (sent < _Data.Length)
                {
                    var count = Math.Min(BlockSize, _Data.Length - sent);
                    await stream.WriteAsync(_Data, sent, count);
                    sent += count;
                    _Progress.Report(new DownloadBytesProgress(sent, _Data.Length));
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _Data.Length;
                return true;
            }
        }
    }
}
