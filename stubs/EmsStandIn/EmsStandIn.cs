// Stand-in for the licence servers that the program talks to: the EMS web services (EmsService) and
// the activation proxy (EmsProxyService), neither of which can be had here. As a licence server's
// stand-in it always refuses: a POST to .../updatekey answers 204 No Content (no update for that key),
// and every other request answers 403 with a short plain-text body naming the refused request.
// Start it with `dotnet run --project stubs/EmsStandIn [prefix]` (default http://localhost:8080/);
// tests start and stop it in-process.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EmsStandIn
{
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts listening on the prefix, which ends with '/', and answers until disposed.
        /// </summary>
        public StandInServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                Answer(context.Request, context.Response);
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path.EndsWith("/updatekey"))
            {
                response.StatusCode = (int)HttpStatusCode.NoContent;
            }
            else
            {
                var body = Encoding.UTF8.GetBytes($"Запрос отклонён: {request.HttpMethod} {path}");
                response.StatusCode = (int)HttpStatusCode.Forbidden;
                response.ContentType = "text/plain; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }

            response.Close();
        }

        public void Dispose() => _listener.Close();

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            new StandInServer(prefix);
            Console.WriteLine($"EMS stand-in listening on {prefix}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
