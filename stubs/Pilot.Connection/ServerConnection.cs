// Stand-in for the client half of the maker's Pilot.Connection library: it talks JSON over HTTP with
// the Pilot-Server stand-in (stubs/Pilot.Server), the login and password going with every request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pilot.Connection.Settings;

namespace Pilot.Connection
{
    public class ServerConnection : IDisposable
    {
        private readonly HttpClient _http;

        public ServerConnection(ConnectionSettings settings)
        {
            _http = new HttpClient { BaseAddress = new Uri(settings.Url) };
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.Login + ":" + settings.Password));
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }

        /// <returns>the database name</returns>
        public string Login(int version, string appName)
        {
            return (string)Get("api/login?version=" + version + "&app=" + Uri.EscapeDataString(appName), CancellationToken.None)["database"];
        }

        /// <returns>the documents of the database: id, text</returns>
        public Dictionary<string, string> GetDocuments()
        {
            return Get("api/documents", CancellationToken.None).ToObject<Dictionary<string, string>>();
        }

        /// <summary>Waits a while for a search that a user sent to Pilot-Server</summary>
        /// <returns>id and query of the search, null when none came</returns>
        public JToken GetSearch(CancellationToken token)
        {
            return Get("api/searches", token);
        }

        public void PostResult(string searchId, string[] ids, string error)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new { id = searchId, ids, error }), Encoding.UTF8);
            Read(_http.PostAsync("api/results", content).GetAwaiter().GetResult());
        }

        private JToken Get(string path, CancellationToken token)
        {
            return Read(_http.GetAsync(path, token).GetAwaiter().GetResult());
        }

        private static JToken Read(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException((string)JObject.Parse(body)["error"]);

            return body.Length == 0 ? null : JToken.Parse(body);
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
