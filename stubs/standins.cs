// Starts the stand-ins from the command line:
//   standins.exe http ROOT PORT      the web stand-in, serving the files under ROOT
//   standins.exe waterfall PORT      the waterfall picture server on 127.0.0.1
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace standins
{
    static class standins
    {
        static void Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "http")
                new HttpProxy(args[1], Convert.ToInt32(args[2]));
            else if (args.Length == 2 && args[0] == "waterfall")
                new WaterfallServer(IPAddress.Loopback, Convert.ToInt32(args[1]));
            else
            {
                Console.WriteLine("usage: standins.exe http ROOT PORT | standins.exe waterfall PORT");
                return;
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

namespace standins
{
    // a TCP server answering each connection on a pool thread
    public abstract class tcpserver
    {
        TcpListener listener;

        protected tcpserver(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(acceptloop) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Stop()
        {
            listener.Stop();
        }

        void acceptloop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(o => answer(client));
            }
        }

        protected abstract void answer(TcpClient client);
    }
}
