/*
 * Starts a WaterfallServer on loopback port 9090 and a send_waterfall worker. The worker uploads
 * the own station's saved waterfall and fetches the friend's picture, and the test checks that the
 * fetched file equals the saved one byte for byte.
 */
using System.IO;
using System.Net;
using System.Threading;
using standins;
using Xunit;

namespace wsprlinux.Tests
{
    public class WaterfallTests : TestEnv
    {
        [Fact]
        public void OwnWaterfallIsUploadedAndFetchedBackAsFriendsPicture()
        {
            WaterfallServer server = new WaterfallServer(IPAddress.Loopback, 9090);
            byte[] picture = new byte[70000];
            new System.Random(3).NextBytes(picture);
            File.WriteAllBytes(info.myFilePath("/tmp/waterfall.sav"), picture);
            info.wfserver_ipaddress = "127.0.0.1";
            info.secondWFinterval = 0;
            info.callsign = "XX1AB";
            info.friendcallsign = "NORMETIA";
            info.tempbitmap = info.getbitmap = info.sendPic = true;
            info.fpicavail = false;
            send_waterfall sw = new send_waterfall();
            try
            {
                // a call other than the two named sends and fetches nothing
                Thread.Sleep(1000);
                Assert.True(info.tempbitmap && info.getbitmap);

                // Setting the own call equal to the friend's call makes the uploaded picture come
                // back as the friend's picture, after which both request flags should be cleared.
                info.callsign = "NORMETIA";
                waitFor(() => info.fpicavail);
                Assert.False(info.tempbitmap);
                Assert.False(info.getbitmap);
                Assert.Equal(picture, File.ReadAllBytes(info.myFilePath("/tmp/friend.pic")));
            }
            finally
            {
                // Being in finally, this runs even when an assertion fails, so neither the worker
                // nor the server is left running after the test.
                info.RunThread = false;
                sw.Stop();
                server.Stop();
                info.sendPic = false;
            }
        }
    }
}
