using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace wsprlinux.Tests
{
    public class QrzTests : TestEnv
    {
        [Fact]
        public void StationPictureIsFetchedCachedAndShown()
        {
            MemoryStream jpg = new MemoryStream();
            using (Bitmap b = new Bitmap(120, 80))
                b.Save(jpg, ImageFormat.Jpeg);
            serve("pics.example/zz3ef.jpg", jpg.ToArray());
            // the page's first read ends before the 5000-byte buffer is full, inside the tag
            serve("www.qrz.com/db/ZZ3EF", Encoding.ASCII.GetBytes("<html><head>\n" + new string(' ', 3980) + "<meta property=\"og:image\" content=\"http://pics.example/zz3ef.jpg\" />\n</head></html>\n"));
            info.showdata = true;
            QrzLookup qrz = new QrzLookup();
            try
            {
                // The call is given in lowercase, but the cache file and page are looked up in
                // uppercase.
                qrz.showCall("zz3ef");
                waitFor(() => qrz.newpic || qrz.nopic);
                Assert.True(qrz.newpic);
                Assert.True(File.Exists(info.myFilePath("pic/ZZ3EF.jpg")));
                Assert.Equal(120, qrz.getPic().Width);
                // getPic clears newpic, so a picture is reported as new only once.
                Assert.False(qrz.newpic);

                // a call without a page ends with no picture
                qrz.showCall("QQ5IJ");
                // QQ5IJ has no page served, so the request gets a 404.
                waitFor(() => qrz.nopic);
                Assert.True(qrz.nopic);
            }
            finally
            {
                // Stops the lookup's background work so that it does not carry over into later
                // tests.
                info.RunThread = false;
                qrz.Stop();
            }
        }
    }
}
