// Stand-in for the maker's error-log server (not available here): a small loopback HTTP server that
// hands out bearer tokens at POST /Token and appends each ErrorLogDTO posted to /api/errorlog, one
// JSON line, to a file. It holds no accounts: any grant_type=password login gets a token, the empty
// user and password included. Start: mono ErrorLogServer.exe <port> <output file>; it runs until killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;

namespace ErrorLogServer
{
    public static class Program
    {
        /// <summary>
        /// Lifetime of a token, in seconds (14 days).
        /// </summary>
        private const int TokenLifetime = 14 * 24 * 3600;

        /// <summary>
        /// Issued tokens and when each expires; requests are handled one at a time.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private static string _outputFile;

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: mono ErrorLogServer.exe <port> <output file>");
                return 2;
            }
            _outputFile = Path.GetFullPath(args[1]);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/, writing to {1}", port, _outputFile);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (path.Equals("/Token", StringComparison.OrdinalIgnoreCase))
            {
                IssueToken(ReadBody(request), response);
            }
            else if (path.Equals("/api/errorlog", StringComparison.OrdinalIgnoreCase))
            {
                StoreErrorLog(request, response);
            }
            else
            {
                Answer(response, 404, null);
            }
        }

        /// <summary>
        /// Form grant_type=password&amp;username=..&amp;password=..; any user and password, empty ones
        /// included, get a fresh token (the stand-in holds no accounts).
        /// </summary>
        private static void IssueToken(string form, HttpListenerResponse response)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in form.Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                fields[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] =
                    parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            string grantType, user;
            fields.TryGetValue("grant_type", out grantType);
            fields.TryGetValue("username", out user);
            if (grantType != "password")
            {
                Answer(response, 400, "{\"error\":\"unsupported_grant_type\"}");
                return;
            }

            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var issued = DateTime.Now;
            var token = new TokenResponseModel
            {
                AccessToken = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
                TokenType = "bearer",
                ExpiresIn = TokenLifetime,
                Username = user,
                IssuedAt = issued.ToUniversalTime().ToString("R"),
                ExpiresAt = issued.AddSeconds(TokenLifetime)
            };
            _tokens[token.AccessToken] = token.ExpiresAt.Value;
            Answer(response, 200, JsonConvert.SerializeObject(token));
        }

        /// <summary>
        /// Needs "Authorization: Bearer &lt;token&gt;" with a token from /Token that has not expired.
        /// </summary>
        private static void StoreErrorLog(HttpListenerRequest request, HttpListenerResponse response)
        {
            var authorization = request.Headers["Authorization"] ?? string.Empty;
            var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? authorization.Substring("Bearer ".Length).Trim() : null;
            DateTime expires;
            if (token == null || !_tokens.TryGetValue(token, out expires) || expires <= DateTime.Now)
            {
                Answer(response, 401, "{\"message\":\"Authorization has been denied for this request.\"}");
                return;
            }

            ErrorLogDTO errorLog;
            try
            {
                errorLog = JsonConvert.DeserializeObject<ErrorLogDTO>(ReadBody(request));
            }
            catch (JsonException e)
            {
                Answer(response, 400, JsonConvert.SerializeObject(new { message = e.Message }));
                return;
            }
            if (errorLog == null)
            {
                Answer(response, 400, "{\"message\":\"empty body\"}");
                return;
            }
            File.AppendAllText(_outputFile, JsonConvert.SerializeObject(errorLog) + "\n", new UTF8Encoding(false));
            Answer(response, 200, null);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Answer(HttpListenerResponse response, int statusCode, string json)
        {
            response.StatusCode = statusCode;
            if (json != null)
            {
                var bytes = Encoding.UTF8.GetBytes(json);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
    }
}
