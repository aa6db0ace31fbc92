/*
 * Gives script code synchronous HTTP GET, POST, PUT and DELETE calls, each aimed at the host
 * property combined with a relative URL. Each call builds a fresh HttpClient, waits for the
 * request to finish and wraps the outcome in a RestServiceResponse. On success it holds the body
 * text, on failure the status code name, and when no client could be built a fixed message. post
 * and put send requestContent as a JSON body. host must hold a non-empty value before any call can
 * reach the network.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

using Jint.Native;

using Zenralix.Implementations.Components.JsEnvironments.Standard.Beans;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsRestService
    {
        public JsRestService(IUserProfileModelReadOnly userProfile)
        {
            _userProfile = userProfile;
        }

        /// <summary>
        /// Defaults to empty. While it is null or empty, every request returns
        /// NullHttpClientResponse without touching the network.
        /// </summary>
        public string host
        {
            get => _host;
            set => _host = value;
        }

        public RestServiceResponse get(string relativeUrl, object requestContent)
        {
            var httpClient = BuildHttpClient(relativeUrl);
            if (httpClient == null)
            {
                return NullHttpClientResponse;
            }

            var httpContent = BuildHttpContent(requestContent);

            // RunSync yields the finished HttpResponseMessage rather than a task, so the method
            // returns only after the request completes.
            var response = AsyncHelpers.RunSync(() => httpClient.GetAsync(httpClient.BaseAddress));
            if (!IsSuccess(response))
            {
                // A failing status returns its enum name as the response text, so 404 gives
                // "NotFound", and the body is not read.
                return new RestServiceResponse
                {
                    isSuccess = false,
                    response = response.StatusCode.ToString()
                };
            }

            var responseMessage = AsyncHelpers.RunSync(() => response.Content.ReadAsStringAsync());
            return new RestServiceResponse
            {
                isSuccess = true,
                response = responseMessage
            };
        }

        public RestServiceResponse post(string relativeUrl, object requestContent)
        {
            var httpClient = BuildHttpClient(relativeUrl);
            if (httpClient == null)
            {
                return NullHttpClientResponse;
            }

            var httpContent = BuildHttpContent(requestContent);

            // The body built from requestContent is sent to the full address held in BaseAddress.
            var response = AsyncHelpers.RunSync(() => httpClient.PostAsync(httpClient.BaseAddress, httpContent));
            if (!IsSuccess(response))
            {
                return new RestServiceResponse
                {
                    isSuccess = false,
                    response = response.StatusCode.ToString()
                };
            }

            var responseMessage = AsyncHelpers.RunSync(() => response.Content.ReadAsStringAsync());
            return new RestServiceResponse
            {
                isSuccess = true,
                response = responseMessage
            };
        }

        public RestServiceResponse put(string relativeUrl, object requestContent)
        {
            var httpClient = BuildHttpClient(relativeUrl);
            if (httpClient == null)
            {
                return NullHttpClientResponse;
            }

            var httpContent = BuildHttpContent(requestContent);

            var response = AsyncHelpers.RunSync(() => httpClient.PutAsync(httpClient.BaseAddress, httpContent));
            if (!IsSuccess(response))
            {
                return new RestServiceResponse
                {
                    isSuccess = false,
                    response = response.StatusCode.ToString()
                };
            }

            var responseMessage = AsyncHelpers.RunSync(() => response.Content.ReadAsStringAsync());
            return new RestServiceResponse
            {
                isSuccess = true,
                response = responseMessage
            };
        }

        public RestServiceResponse delete(string relativeUrl, string requestContent)
        {
            var httpClient = BuildHttpClient(relativeUrl);
            if (httpClient == null)
            {
                return NullHttpClientResponse;
            }

            var httpContent = BuildHttpContent(requestContent);

            var response = AsyncHelpers.RunSync(() => httpClient.DeleteAsync(httpClient.BaseAddress));
            if (!IsSuccess(response))
            {
                return new RestServiceResponse
                {
                    isSuccess = false,
                    response = response.StatusCode.ToString()
                };
            }

            var responseMessage = AsyncHelpers.RunSync(() => response.Content.ReadAsStringAsync());
            return new RestServiceResponse
            {
                isSuccess = true,
                response = responseMessage
            };
        }

        /// <summary>
        /// There is one instance per service, and it is returned as is whenever no client can be
        /// built, so all such results are the same object.
        /// </summary>
        private readonly RestServiceResponse NullHttpClientResponse = new RestServiceResponse
        {
            isSuccess = false,
            response = "Null HttpClient"
        };

        private IUserProfileModelReadOnly _userProfile;
        private string _host = string.Empty;

        private HttpClient? BuildHttpClient(string relativeUrl)
        {
            if (!string.IsNullOrEmpty(_host))
            {
                try
                {
                    // UriBuilder adds the http scheme when host has none, so a bare host name
                    // still yields an absolute URI.
                    var baseAddres = new UriBuilder(_host).Uri;
                    var httpMessageHandler = new HttpClientHandler();

                    var httpClient = new HttpClient(httpMessageHandler);
                    // relativeUrl is resolved against the host by standard URI rules. A leading
                    // slash replaces any path in host, a path without one replaces the host's last
                    // segment, and an absolute URL replaces the host entirely.
                    httpClient.BaseAddress = new Uri(baseAddres, relativeUrl);

                    return httpClient;
                }
                catch (Exception e)
                {
                    // A malformed host or relative URL ends up here. The message goes to the
                    // console and null is returned, which each caller turns into
                    // NullHttpClientResponse.
                    Console.WriteLine(e.Message);
                }
            }

            return null;
        }

        private StringContent BuildHttpContent(object requestContent)
        {
            // Strings pass through unchanged. Anything else is serialized with Newtonsoft.Json, so
            // a null argument becomes the text null.
            var strContent = requestContent is string stringValue ? Convert.ToString(stringValue) : JsonConvert.SerializeObject(requestContent);
            // The content type is always application/json, even when a plain string was supplied.
            var httpContent = new StringContent(strContent)
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
            };

            return httpContent;
        }

        private bool IsSuccess(HttpResponseMessage response)
        {
            // True for any 2xx status; OK, Accepted and Created all fall within that range.
            return response.IsSuccessStatusCode ||
                response.StatusCode == System.Net.HttpStatusCode.OK ||
                response.StatusCode == System.Net.HttpStatusCode.Accepted ||
                response.StatusCode == System.Net.HttpStatusCode.Created;
        }
    }
}
