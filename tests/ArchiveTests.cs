/*
 * Checks download_spots' ReadArchive against monthly archive zips that are built in memory and
 * served under the archive's host and path. One test imports the current month and a month
 * thirteen months back and compares the SPOTS and ARCHIVE tables afterwards. The other test covers
 * a missing archive and one that is too small.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace wsprlinux.Tests
{
    public class ArchiveTests : TestEnv
    {
        // a monthly archive zip holding own, friend's and other calls' spots; the others' random
        // codes keep it from shrinking under the size limit
        static byte[] archive(int year, int month, int padding)
        {
            // Noon on the 2nd puts every spot well inside the month being archived.
            long t = unix(new DateTime(year, month, 2, 12, 0, 0));
            // The fixed seed makes the padding bytes, and so the zip's size, the same on every
            // run.
            Random rnd = new Random(1);
            byte[] code = new byte[40];
            StringBuilder sb = new StringBuilder();
            sb.Append("1," + t + ",XX1AB,JO31km,-12,7.040123,ZZ3EF,IO91wm,23,0,484,270,7,2.6,0\n");
            sb.Append("2," + (t + 120) + ",ZZ3EF,IO91wm,-20,7.040150,YY2CD,JN58td,37,0,900,90,7,2.6,0\n");
            for (int i = 0; i < padding; i++)
            {
                rnd.NextBytes(code);
                // BitConverter.ToString turns the 40 random bytes into 119 characters ("AB-CD-…").
                // Each padding row therefore adds well over 100 bytes that Deflate can hardly
                // shrink, so 30000 rows clear the size limit and 100 rows do not.
                sb.Append((i + 3) + "," + t + ",QQ" + i + "R,IO91wm,-20,7.040150,WW" + i + "S,JN58td,37,0,900,90,7,2.6," + BitConverter.ToString(code) + "\n");
            }
            MemoryStream ms = new MemoryStream();
            using (ZipArchive za = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (Stream s = za.CreateEntry("wsprspots.csv", CompressionLevel.Optimal).Open())
            {
                byte[] b = Encoding.ASCII.GetBytes(sb.ToString());
                s.Write(b, 0, b.Length);
            }
            // ToArray must come after the using blocks end, because ZipArchive writes its central
            // directory when it is disposed. leaveOpen true keeps ms readable after that.
            return ms.ToArray();
        }

        static string name(DateTime d)
        {
            return "wsprnet.org/archive/wsprspots-" + d.Year + "-" + d.Month.ToString("00") + ".csv.zip";
        }

        [Fact]
        public void ArchivesAreDownloadedUnzippedAndImported()
        {
            DateTime now = DateTime.UtcNow;
            DateTime past = now.AddMonths(-13);
            serve(name(now), archive(now.Year, now.Month, 30000));
            serve(name(past), archive(past.Year, past.Month, 30000));
            download_spots ds = idle<download_spots>();

            // this month: own and friend's spots, no ARCHIVE mark
            Assert.True((bool)call(ds, "ReadArchive", now.Year, now.Month));
            // Column 1 is the reporter. The first spot was heard by XX1AB and the second was sent
            // by YY2CD, in time order.
            DataTable dt = SpotStore.ReadDataTable("select callsign, reporter, qrg from SPOTS order by datetime");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("XX1AB", dt.Rows[0][1].ToString());
            Assert.Equal("YY2CD", dt.Rows[1][0].ToString());
            Assert.Equal(0, SpotStore.ReadDataTable("select * from ARCHIVE").Rows.Count);
            // The downloaded zip is deleted after the import, and updatehist is raised so the
            // history is redrawn.
            Assert.False(File.Exists(info.myFilePath("spots.zip")));
            Assert.True(info.updatehist);

            // a past month through the second source: own spots only, marked as done
            Assert.True((bool)call(ds, "ReadArchive", past.Year, past.Month));
            // The past month adds exactly one spot to the two already stored.
            Assert.Equal(3, SpotStore.ReadDataTable("select * from SPOTS").Rows.Count);
            dt = SpotStore.ReadDataTable("select spotarchive from ARCHIVE");
            // The ARCHIVE mark holds the month as yyyyMM, which keeps that month from being
            // fetched again.
            Assert.Equal(past.ToString("yyyyMM"), dt.Rows[0][0].ToString());
        }

        [Fact]
        public void ArchivesMissingOrUnderTheSizeLimitAreRejected()
        {
            DateTime now = DateTime.UtcNow;
            download_spots ds = idle<download_spots>();
            // Nothing is served yet, so the request gets a 404 and ReadArchive gives false.
            Assert.False((bool)call(ds, "ReadArchive", now.Year, now.Month));

            serve(name(now), archive(now.Year, now.Month, 100));
            Assert.False((bool)call(ds, "ReadArchive", now.Year, now.Month));
            // A rejected archive leaves neither a spots.zip nor any imported rows behind.
            Assert.False(File.Exists(info.myFilePath("spots.zip")));
            Assert.Equal(0, SpotStore.ReadDataTable("select * from SPOTS").Rows.Count);
        }
    }
}
