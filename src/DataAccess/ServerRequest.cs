using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// Builds the requests of the app's client classes to the backend at the app's server address.
    /// </summary>
    internal static class ServerRequest
    {
        public static string Url(IHCVApplication application, string path) => application.ServerAddress.TrimEnd('/') + path;

        /// <summary>
        /// A request with an optional JSON body. onSuccess gets a 2xx answer; onFail gets the status
        /// code and message, or (0, "No internet connection.") when no answer came, as HTTPUtilities
        /// reports them.
        /// </summary>
        public static HTTPRequest Create(IHCVApplication application, string path, HTTPMethods method, object body,
            Action<HTTPResponse> onSuccess, Action<int, string> onFail)
        {
            var request = new HTTPRequest(new Uri(Url(application, path)), method, (req, resp) =>
            {
                if (resp == null) onFail?.Invoke(0, "No internet connection.");
                else if (!resp.IsSuccess) onFail?.Invoke(resp.StatusCode, resp.Message);
                else onSuccess?.Invoke(resp);
            });
            if (body != null)
            {
                request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                request.AddHeader("Content-Type", "application/json");
            }
            return request;
        }

        /// <summary>
        /// Signs the request for the logged-in user; the backend knows the user by these credentials.
        /// </summary>
        public static HTTPRequest Authorize(this HTTPRequest request, IUSerSettings userSettings)
        {
            request.SetHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userSettings.Email + ":" + userSettings.Password)));
            return request;
        }
    }
}
