using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// A small HttpListener server: every request is answered, as UTF-8 text, with what the
    /// response function returns for it.
    /// </summary>
    public class WebServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> _responderMethod;

        /// <param name="responderMethod">Builds the answer to a request.</param>
        /// <param name="prefixes">Listener prefixes, e.g. "http://localhost:8080/".</param>
        public WebServer(Func<HttpListenerRequest, string> responderMethod, params string[] prefixes)
        {
            foreach (var prefix in prefixes)
            {
                _listener.Prefixes.Add(prefix);
            }
            _responderMethod = responderMethod;
        }

        /// <summary>
        /// Starts listening, then serves on a background thread until Stop; each request is
        /// answered on a thread-pool thread.
        /// </summary>
        public void Run()
        {
            _listener.Start();
            var thread = new Thread(Listen) { IsBackground = true, Name = "WebServer" };
            thread.Start();
        }

        /// <summary>
        /// Stops listening and closes the listener.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                ThreadPool.QueueUserWorkItem(Respond, context);
            }
        }

        private void Respond(object state)
        {
            var context = (HttpListenerContext)state;
            try
            {
                string text = null;
                try
                {
                    text = _responderMethod(context.Request) ?? string.Empty;
                }
                catch (Exception)
                {
                    // The function failed: the request is answered 500 with no body.
                    context.Response.StatusCode = 500;
                }
                if (text != null)
                {
                    var buffer = Encoding.UTF8.GetBytes(text);
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    // The pages calling the local server come from other origins and must be able to read the answer.
                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away: only this request ends.
                context.Response.Abort();
            }
        }
    }
}
