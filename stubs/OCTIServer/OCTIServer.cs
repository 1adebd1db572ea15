// Stand-in for the OCTI server, which relays the CRM's commands to the desktops and is not
// rebuilt: one user, plain HTTP on a local URL.
//   POST <url>          the helper's OpenCTIObject: kept as the latest and printed; the answer is
//                       the JSON array of the commands queued since.
//   POST <url>commands  the CRM's side: queues one command (a JSON object) as sent.
//   GET  <url>          the latest object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace OCTIServer
{
    public class OCTIServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> queuedCommands = new List<string>();
        private string latestObject = "";

        public OCTIServer(string url)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            listener.BeginGetContext(answer, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(answer, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string reply;
            lock (queuedCommands)
            {
                if (context.Request.HttpMethod != "POST")
                {
                    reply = latestObject;
                }
                else if (context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/commands"))
                {
                    queuedCommands.Add(body);
                    Console.WriteLine("command queued: " + body);
                    reply = "queued";
                }
                else
                {
                    // Printed when it changed, the time of the update aside.
                    if (Regex.Replace(body, "\"LastUpdate\":[^,}]*", "") != Regex.Replace(latestObject, "\"LastUpdate\":[^,}]*", ""))
                    {
                        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " object: " + body);
                    }
                    latestObject = body;
                    reply = "[" + string.Join(",", queuedCommands) + "]";
                    queuedCommands.Clear();
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/octi/";
            new OCTIServer(url);
            Console.WriteLine("OCTI server stand-in listening on " + url + " (Ctrl+C stops it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
