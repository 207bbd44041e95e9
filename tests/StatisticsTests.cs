/*
 * Writes five archive-format spots dated relative to the current time, runs doqueries' calculate
 * method by reflection and checks what it leaves in info: counts, maximum distances, call and
 * locator lists, and the combined RX and TX lines. Each calculate call fills the result slot
 * chosen by its last argument, so one test can compare a filled window with an empty one. The
 * window tests also use writeSpots.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace wsprlinux.Tests
{
    public class StatisticsTests : TestEnv
    {
        // XX1AB and YY2CD both hear ZZ3EF at t1, XX1AB hears QQ5IJ, YY2CD hears WW4GH, ZZ3EF hears XX1AB
        internal static void writeSpots(DateTime now)
        {
            // All three times fall within the last 24 hours that the tests query, and t3 is the
            // newest, so its spot heads the newest-first list.
            long t1 = unix(now.AddMinutes(-30)), t2 = unix(now.AddMinutes(-20)), t3 = unix(now.AddMinutes(-10));
            List<CallListEntry> l = new List<CallListEntry>();
            foreach (string line in new string[] {
                "1," + t1 + ",XX1AB,JO31km,-12,7.040123,ZZ3EF,IO91wm,23,0,484,270,7,2.6,0",
                "2," + t1 + ",YY2CD,JN58td,-15,7.040123,ZZ3EF,IO91wm,23,0,700,270,7,2.6,0",
                "3," + t2 + ",XX1AB,JO31km,-20,7.040130,QQ5IJ,JN58td,23,0,800,90,7,2.6,0",
                "4," + t3 + ",YY2CD,JN58td,-8,14.097100,WW4GH,FN31pr,23,0,6000,290,14,2.6,0",
                "5," + t1 + ",ZZ3EF,IO91wm,-22,7.040140,XX1AB,JO31km,37,0,484,90,7,2.6,0" })
            {
                CallListEntry c = new CallListEntry();
                c.setDownloadString(line);
                l.Add(c);
            }
            SpotStore.WriteData(l, "test");
        }

        [Fact]
        public void OwnAndFriendsSpotsAreCountedAndListedSideBySide()
        {
            DateTime now = DateTime.UtcNow;
            writeSpots(now);
            // idle builds the instance with RunThread cleared, so its own thread ends and
            // calculate runs synchronously on the test thread.
            doqueries dq = idle<doqueries>();
            call(dq, "calculate", now.AddHours(-24), now, "UNTILNOW");

            // UNTILNOW fills slot 0; each distance is the largest distance field in its group, for
            // example 800 beats 484 among XX1AB's receptions.
            Assert.Equal(new[] { 2, 2, 1, 0 }, new[] { info.myRXspots[0], info.urRXspots[0], info.myTXspots[0], info.urTXspots[0] });
            Assert.Equal(new[] { 2, 2, 1, 0 }, new[] { info.myRXcallsNum[0], info.urRXcallsNum[0], info.myTXcallsNum[0], info.urTXcallsNum[0] });
            Assert.Equal(new[] { 800, 6000, 484, 0 }, new[] { info.myRXmaxdist[0], info.urRXmaxdist[0], info.myTXmaxdist[0], info.urTXmaxdist[0] });
            // Entries carry more text after the call, so only the first word is compared; the
            // expected order is alphabetical.
            Assert.Equal(new[] { "QQ5IJ", "ZZ3EF" }, info.myRXcalls[0].ConvertAll(c => c.Split(' ')[0]));
            Assert.Equal(new[] { "ZZ3EF" }, info.myTXcalls[0].ConvertAll(c => c.Split(' ')[0]));
            Assert.Equal(new[] { "IO91wm", "JN58td" }, info.myRXqthlocs[0]);

            // newest first; ZZ3EF heard by both stands on one line, the stronger side marked
            List<string> rx = info.RXlist[0];
            Assert.Equal(3, rx.Count);
            Assert.StartsWith("U1", rx[0]);
            Assert.Contains("WW4GH", rx[0]);
            Assert.StartsWith("M1", rx[1]);
            Assert.Contains("QQ5IJ", rx[1]);
            // Dividing ticks by 100000000 gives the 10-second units that info.datum takes. ZZ3EF
            // was reported at -12 dB by XX1AB and -15 dB by YY2CD, so the line carries the own
            // side's M1 mark.
            Assert.StartsWith("M1" + info.datum(new DateTime(1970, 1, 1).AddSeconds(unix(now.AddMinutes(-30))).Ticks / 100000000), rx[2]);
            Assert.Equal(2, rx[2].Split(new[] { "ZZ3EF" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("7.040123", rx[2]);
            Assert.Single(info.TXlist[0]);

            // differences only: each side keeps the calls the other lacks
            info.diffonly = true;
            call(dq, "calculate", now.AddHours(-24), now, "UNTILNOW");
            Assert.Equal(new[] { "QQ5IJ" }, info.myRXcalls[0]);
            Assert.Equal(new[] { "WW4GH" }, info.urRXcalls[0]);
            Assert.Equal(2, info.RXlist[0].Count);
            Assert.DoesNotContain(info.RXlist[0], l => l.Contains("ZZ3EF"));

            // a span without spots
            call(dq, "calculate", now.AddYears(-3), now.AddYears(-2), "SPAN");
            // SPAN fills slot 1. With no spots between three and two years ago, the counts stay
            // zero, the lists stay empty and the RX line list is null rather than empty.
            Assert.Equal(0, info.myRXspots[1] + info.urRXspots[1] + info.myTXspots[1] + info.myRXmaxdist[1]);
            Assert.Empty(info.myRXcalls[1]);
            Assert.Empty(info.urTXqthlocs[1]);
            Assert.Null(info.RXlist[1]);
        }

        [Fact]
        public void BandSelectionCountsOnlyThatBand()
        {
            DateTime now = DateTime.UtcNow;
            writeSpots(now);
            // With band 20 only the 14.097100 MHz spot is left, and the friend heard it.
            info.spotband = "20";
            doqueries dq = idle<doqueries>();
            call(dq, "calculate", now.AddHours(-24), now, "UNTILNOW");
            Assert.Equal(0, info.myRXspots[0]);
            Assert.Equal(1, info.urRXspots[0]);
            Assert.Equal(new[] { "WW4GH" }, info.urRXcalls[0].ConvertAll(c => c.Split(' ')[0]));
        }
    }
}
