// Stand-in for the web servers the program reaches (the spot archive and its mirror, the ranking
// pages, the station-picture pages): an HTTP proxy, used through http_proxy, that answers a request
// for http://HOST/PATH with the file ROOT/HOST/PATH, and 404 when there is none.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace standins
{
    public class HttpProxy : tcpserver
    {
        string root;

        public HttpProxy(string root, int port) : base(IPAddress.Loopback, port)
        {
            this.root = root;
        }

        protected override void answer(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                StreamReader sr = new StreamReader(ns, Encoding.ASCII);
                string request = sr.ReadLine();
                string header;
                while (!string.IsNullOrEmpty(header = sr.ReadLine()))
                {
                }
                byte[] body = Encoding.ASCII.GetBytes("not found");
                string status = "404 Not Found";
                try
                {
                    Uri uri = new Uri(request.Split(' ')[1]);
                    string file = Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                    if (File.Exists(file))
                    {
                        body = File.ReadAllBytes(file);
                        status = "200 OK";
                    }
                }
                catch
                {
                }
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                ns.Write(head, 0, head.Length);
                ns.Write(body, 0, body.Length);
            }
        }
    }
}
