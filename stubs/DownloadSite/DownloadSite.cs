// STAND-IN for the font download sites and www.lanrilio.example, which these machines can't reach.
// A small HTTP server on 127.0.0.1 that serves the files of the folder given on its command line,
// whatever the host name of the request: runs point http_proxy at it. It prints its port first.
// Every answer carries a session cookie; a file under session/ is refused (403) to a request that
// doesn't send back a cookie it gave, as a site does that needs its page loaded first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DownloadSite
{
    class Program
    {
        static string root;
        static HashSet<string> sessions = new HashSet<string>();

        static void Main(string[] args)
        {
            root = Path.GetFullPath(args[0]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Console.WriteLine(((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                string session = null;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (string cookie in line.Substring(7).Split(';'))
                        {
                            string[] pair = cookie.Trim().Split('=');
                            lock (sessions)
                            {
                                if (pair[0] == "session" && pair.Length > 1 && sessions.Contains(pair[1])) session = pair[1];
                            }
                        }
                    }
                }

                string target = request.Length > 1 ? request[1] : "/";
                int hostEnd = target.StartsWith("http://") ? target.IndexOf('/', 7) : 0;
                target = hostEnd < 0 ? "/" : target.Substring(hostEnd);
                target = Uri.UnescapeDataString(target.Split('?')[0]).TrimStart('/');
                string file = Path.GetFullPath(Path.Combine(root, target));

                string status = "200 OK";
                byte[] body = new byte[0];
                if (!File.Exists(file))
                {
                    status = "404 Not Found";
                }
                else if (target.StartsWith("session/") && session == null)
                {
                    status = "403 Forbidden";
                }
                else
                {
                    body = File.ReadAllBytes(file);
                }

                StringBuilder head = new StringBuilder("HTTP/1.1 " + status + "\r\n");
                if (session == null)
                {
                    session = Guid.NewGuid().ToString("N");
                    lock (sessions)
                    {
                        sessions.Add(session);
                    }
                    head.Append("Set-Cookie: session=" + session + "; Path=/\r\n");
                }
                head.Append("Content-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
