/*
 * Static helpers for JSON POSTs and byte downloads against a shared base URI, which callers set
 * through BaseUri. Each call creates and disposes its own HttpClient with a 60-second timeout and
 * blocks on the result. Failures are logged and returned as null from Post or as an empty array
 * from GetByteArray, rather than thrown.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    public static class DataCaller
    {
        static Uri _baseUri;
        public static Uri BaseUri
        {
            get
            {
                return _baseUri;
            }
            set
            {
                _baseUri = value;
            }
        }

        public static object Post(string url, object postData)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(60); //timeout - this applies to all requests, not individual requests as with earlier versions of .NET.....
                    // A relative url is resolved against this base; if the base is null, the url
                    // must be absolute.
                    httpClient.BaseAddress = _baseUri;
                    var content = new StringContent(JsonConvert.SerializeObject(postData));
                    // This replaces StringContent's default text/plain type, so the header carries
                    // bare application/json with no charset parameter.
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    HttpResponseMessage httpResponse = httpClient.PostAsync(url, content).Result; //PostAsync
                    // Non-success status codes are not checked, so an error response's body is
                    // still parsed and returned.
                    if (httpResponse != null && httpResponse.Content != null)
                    {
                        try
                        {
                            // With no target type, structured JSON comes back as a token tree; for
                            // example, {"id":1} yields a JObject.
                            return JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);
                        }
                        catch (System.Exception ex)
                        {
                            AppContext.Logger.Error("Exception: Post", ex.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (AggregateException ex)
                {
                    AppContext.Logger.Error("Exception: Post", ex.Message);
                    return null;
                }
            }
        }

        public static byte[] GetByteArray(string url)
        {
            byte[] dataBytes = null;
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(60); //timeout - this applies to all requests, not individual requests as with earlier versions of .NET.....

                    //{baseUrl}{url}
                    dataBytes = httpClient.GetByteArrayAsync(new Uri(_baseUri, url)).Result;

                }
                catch (System.Exception ex)
                {
                    AppContext.Logger.Error("Exception: GetByteArray", ex.Message);
                }
            }
            // A failure and an empty body both come back as an empty array, so callers cannot tell
            // them apart.
            if (dataBytes == null || dataBytes.Length == 0)
            {
                return new byte[0];
            }
            return dataBytes;
        }
    }
}
