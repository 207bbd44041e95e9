using System;
using System.IO;
using System.Net;
using System.Reflection;
using standins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace wsprlinux.Tests
{
    /// <summary>
    /// Each test gets its own data folder and web folder; the web stand-in is the proxy.
    /// </summary>
    public class TestEnv : IDisposable
    {
        static HttpProxy proxy;
        static string proxyroot = Path.Combine(Path.GetTempPath(), "wsprtest-web-" + Guid.NewGuid().ToString("N"));

        public TestEnv()
        {
            info.datapath = Path.Combine(Path.GetTempPath(), "wsprtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(info.datapath);
            if (proxy == null)
            {
                proxy = new HttpProxy(proxyroot, 0);
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", proxy.Port);
            }
            if (Directory.Exists(proxyroot))
                Directory.Delete(proxyroot, true);
            info.RunThread = true;
            info.use_mysql = false;
            info.callsign = "XX1AB";
            info.friendcallsign = info.friendcallsign1 = "YY2CD";
            info.friendcallsign2 = info.friendcallsign3 = "";
            info.spotband = "ALL";
            info.diffonly = false;
            info.updatehist = false;
        }

        // seconds since 1970, as the archive lines give the time
        protected static long unix(DateTime t)
        {
            return (long)(t - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // puts a file where the web stand-in serves http://HOST/PATH
        protected void serve(string hostpath, byte[] content)
        {
            string file = Path.Combine(proxyroot, hostpath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
        }

        // an instance whose thread has ended at once, as after the window's exit
        protected static T idle<T>()
        {
            info.RunThread = false;
            object o = Activator.CreateInstance(typeof(T), true);
            call(o, "Stop");
            info.RunThread = true;
            return (T)o;
        }

        // waits up to 15 s, the window's messages handled meanwhile
        protected static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        protected static object call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public void Dispose()
        {
            info.RunThread = true;
            try
            {
                Directory.Delete(info.datapath, true);
            }
            catch { }
        }
    }
}
