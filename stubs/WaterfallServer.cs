// Stand-in for the waterfall picture server: it keeps each upload (10-byte callsign, 4-byte
// little-endian length, picture) under its callsign, and answers a bare 10-byte request with the
// picture kept under that callsign, then closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace standins
{
    public class WaterfallServer : tcpserver
    {
        Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();

        public WaterfallServer(IPAddress address, int port) : base(address, port)
        {
        }

        protected override void answer(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    string call = Encoding.ASCII.GetString(read(ns, 10));
                    // an upload goes on after the callsign, a request says nothing more
                    if (client.Client.Poll(500000, SelectMode.SelectRead) && client.Available > 0)
                    {
                        int len = BitConverter.ToInt32(read(ns, 4), 0);
                        byte[] picture = read(ns, len);
                        lock (pictures)
                            pictures[call] = picture;
                        Console.WriteLine("waterfall of " + call.Trim() + " kept, " + len + " bytes");
                    }
                    else
                    {
                        byte[] picture;
                        lock (pictures)
                            pictures.TryGetValue(call, out picture);
                        if (picture != null)
                            ns.Write(picture, 0, picture.Length);
                        Console.WriteLine("waterfall of " + call.Trim() + " asked for, " + (picture == null ? 0 : picture.Length) + " bytes");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("waterfall server: " + e.Message);
            }
        }

        static byte[] read(Stream s, int len)
        {
            byte[] buf = new byte[len];
            int n = 0;
            while (n < len)
            {
                int r = s.Read(buf, n, len - n);
                if (r == 0)
                    throw new EndOfStreamException();
                n += r;
            }
            return buf;
        }
    }
}
