// Plain stand-in for Pilot-Server, a host program that is not rebuilt here. It serves one database:
//   Pilot.Server <url> <database> <login> <password> <documents folder>
// Every /api request must carry the login and password (Basic). The documents are the text files of
// the folder (id = file name, text = content). A user's GET /search?q=... is held until the connected
// text search server has fetched it (GET /api/searches) and posted the ids back (POST /api/results).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pilot.Server
{
    public class Program
    {
        private static readonly BlockingCollection<JObject> PendingSearches = new BlockingCollection<JObject>();
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> Results = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Pilot-Server stand-in: database " + args[1] + " at " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context, args));
            }
        }

        private static void Handle(HttpListenerContext context, string[] args)
        {
            var request = context.Request;
            var status = 200;
            object answer = null;
            var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[2] + ":" + args[3]));
            if (request.Url.AbsolutePath == "/search")
                status = Search(request.QueryString["q"], out answer);
            else if (request.Headers["Authorization"] != credentials)
            {
                status = 401;
                answer = new { error = "Wrong login or password" };
            }
            else switch (request.Url.AbsolutePath)
            {
                case "/api/login":
                    answer = new { database = args[1] };
                    break;
                case "/api/documents":
                    answer = Directory.GetFiles(args[4]).ToDictionary(Path.GetFileName, File.ReadAllText);
                    break;
                case "/api/searches":
                    answer = PendingSearches.TryTake(out var search, 20000) ? search : null;
                    break;
                case "/api/results":
                    var result = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                    if (Results.TryRemove((string)result["id"], out var waiting))
                        waiting.SetResult(result);
                    break;
                default:
                    status = 404;
                    answer = new { error = "Not found: " + request.Url.AbsolutePath };
                    break;
            }

            var response = context.Response;
            response.StatusCode = answer == null ? 204 : status;
            if (answer != null)
            {
                response.ContentType = "application/json";
                response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
            }
            response.Close();
        }

        private static int Search(string query, out object answer)
        {
            var id = Guid.NewGuid().ToString();
            var waiting = Results[id] = new TaskCompletionSource<JObject>();
            var search = new JObject { ["id"] = id, ["query"] = query };
            // a search taken by a text search server that went away unanswered is offered again
            for (var i = 0; i < 5 && !waiting.Task.IsCompleted; i++)
            {
                if (!PendingSearches.Contains(search))
                    PendingSearches.Add(search);
                waiting.Task.Wait(2000);
            }

            if (!waiting.Task.IsCompleted)
            {
                Results.TryRemove(id, out _);
                answer = new { error = "No text search server answered" };
                return 504;
            }

            var result = waiting.Task.Result;
            var error = (string)result["error"];
            answer = error == null ? (object)new { ids = result["ids"] } : new { error };
            return error == null ? 200 : 400;
        }
    }
}
