// Stand-in for the game's web servers (feedback upload, lobby, version and ad switches): one small
// HTTP/1.1 server on a loopback address. Set as the http proxy (http_proxy=http://127.0.0.1:PORT),
// it receives the game's requests for those host names in absolute form and answers each by its
// path (the paths are distinct); plain requests to it work the same. One request per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WebStandIn
{
    /// <summary>A request as the handlers see it: path, query and form fields, and the address it came in on.</summary>
    public class Request
    {
        public string Method, Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public IPAddress LocalAddress;
    }

    public class WebServer
    {
        readonly Dictionary<string, Func<Request, string>> m_routes = new Dictionary<string, Func<Request, string>>();
        TcpListener m_listener;

        /// <summary>Reports of the feedback page go to this folder.</summary>
        public WebServer(string reportsFolder)
        {
            Feedback.Map(m_routes, reportsFolder);
            Lobby.Map(m_routes);
            Switches.Map(m_routes);
        }

        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1 at the port (0: a free one, kept for later restarts).</summary>
        public void Start(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port == 0 ? Port : port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            TcpListener listener = m_listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(c));
                }
            });
        }

        /// <summary>Stops listening: the game's requests then fail to connect.</summary>
        public void Stop() => m_listener.Stop();

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                int status = 200;
                string body;
                try
                {
                    Request r = Read(s);
                    r.LocalAddress = ((IPEndPoint)client.Client.LocalEndPoint).Address;
                    if (m_routes.TryGetValue(r.Path, out var handler)) body = handler(r);
                    else { status = 404; body = "not found"; }
                    Console.WriteLine(r.Method + " " + r.Path + " -> " + status + " " + body);
                }
                catch (Exception e) { status = 400; body = e.Message; }
                byte[] b = Encoding.UTF8.GetBytes(body);
                string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n";
                s.Write(Encoding.ASCII.GetBytes(head));
                s.Write(b);
            }
        }

        static Request Read(Stream s)
        {
            var r = new Request();
            string[] line = ReadLine(s).Split(' ');
            r.Method = line[0];
            string target = line[1];
            if (target.StartsWith("http://"))
            {
                int slash = target.IndexOf('/', 7);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            r.Path = q < 0 ? target : target.Substring(0, q);
            if (q >= 0) ParseUrlEncoded(target.Substring(q + 1), r.Query);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string h = ReadLine(s); h != ""; h = ReadLine(s))
                headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
            byte[] body = new byte[headers.TryGetValue("Content-Length", out string len) ? int.Parse(len) : 0];
            for (int n = 0; n < body.Length;)
            {
                int k = s.Read(body, n, body.Length - n);
                if (k == 0) throw new IOException("body cut short");
                n += k;
            }
            string type = headers.TryGetValue("Content-Type", out string t) ? t : "";
            if (type.StartsWith("application/x-www-form-urlencoded")) ParseUrlEncoded(Encoding.UTF8.GetString(body), r.Form);
            else if (type.StartsWith("multipart/form-data")) ParseMultipart(body, type.Substring(type.IndexOf("boundary=") + 9).Trim('"'), r.Form);
            return r;
        }

        static string ReadLine(Stream s)
        {
            var b = new List<byte>();
            for (int c = s.ReadByte(); c != '\n'; c = s.ReadByte())
            {
                if (c < 0) throw new IOException("connection closed");
                if (c != '\r') b.Add((byte)c);
            }
            return Encoding.UTF8.GetString(b.ToArray());
        }

        static void ParseUrlEncoded(string text, Dictionary<string, string> into)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int e = pair.IndexOf('=');
                into[WebUtility.UrlDecode(e < 0 ? pair : pair.Substring(0, e))] = e < 0 ? "" : WebUtility.UrlDecode(pair.Substring(e + 1));
            }
        }

        /// <summary>Each part between the boundaries: its name from Content-Disposition, its value as UTF-8 text.</summary>
        static void ParseMultipart(byte[] body, string boundary, Dictionary<string, string> into)
        {
            string text = Encoding.Latin1.GetString(body);
            foreach (string part in text.Split("--" + boundary))
            {
                int end = part.IndexOf("\r\n\r\n");
                if (end < 0) continue;
                string head = part.Substring(0, end);
                int n = head.IndexOf("name=");
                if (n < 0) continue;
                string name = head.Substring(n + 5).Split(';', '\r')[0].Trim('"');
                string value = part.Substring(end + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                into[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
            }
        }
    }
}
