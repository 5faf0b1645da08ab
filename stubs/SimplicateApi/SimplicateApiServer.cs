// Replacement of the Simplicate REST API server (not available here): serves the resources of a
// data file under /api/v2/crm/<name>.json to callers with the right Authentication-Key and -Secret.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SimplicateApi
{
    public class SimplicateApiServer : IDisposable
    {
        private const string constApiPath = "/api/v2/crm/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly JObject _data;

        public SimplicateApiServer(string Url, string ApiKey, string ApiSecret, JObject Data)
        {
            _listener.Prefixes.Add(Url.TrimEnd('/') + "/");
            _apiKey = ApiKey;
            _apiSecret = ApiSecret;
            _data = Data;
            _listener.Start();
            Task.Run(this.serve);
        }

        public static void Main(string[] args)
        {
            using (new SimplicateApiServer(args[0], args[1], args[2], JObject.Parse(File.ReadAllText(args[3]))))
            {
                Console.WriteLine(String.Format("Simplicate API replacement on {0}", args[0]));
                Task.Delay(-1).Wait();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                this.answer(context.Request, context.Response);
            }
        }

        private void answer(HttpListenerRequest Request, HttpListenerResponse Response)
        {
            string path = Request.Url.AbsolutePath;
            string name = path.StartsWith(constApiPath) && path.EndsWith(".json") ? path.Substring(constApiPath.Length, path.Length - constApiPath.Length - 5) : null;
            JToken data = name == null ? null : _data[name];

            if (Request.Headers["Authentication-Key"] != _apiKey || Request.Headers["Authentication-Secret"] != _apiSecret)
            {
                Response.StatusCode = 401;
            }
            else if (data == null)
            {
                Response.StatusCode = 404;
            }
            else
            {
                if (data is JArray)
                {
                    int offset = int.Parse(Request.QueryString["offset"] ?? "0");
                    int limit = int.Parse(Request.QueryString["limit"] ?? "100");
                    data = new JArray(data.Skip(offset).Take(limit));
                }
                byte[] body = Encoding.UTF8.GetBytes(new JObject(new JProperty("data", data)).ToString(Newtonsoft.Json.Formatting.None));
                Response.ContentType = "application/json";
                Response.OutputStream.Write(body, 0, body.Length);
            }
            Response.Close();
        }
    }
}
