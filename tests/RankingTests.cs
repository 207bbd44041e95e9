/*
 * Feeds ranking with served ranking pages and with 2-way spots written to the SpotStore, then
 * calls its private pollAll and DiffRank through reflection. The checks cover the formatted band
 * lists and the text that compares the own station's 2-way partners with the other station's.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace wsprlinux.Tests
{
    public class RankingTests : TestEnv
    {
        static string page(string title, string rows)
        {
            // The list title is taken from the page title after "2-way reports -", with its
            // leading space kept.
            return "<html><head>\n<title>2-way reports - " + title + "</title>\n</head><body><pre>\n" + rows + "</pre></body></html>\n";
        }

        [Fact]
        public void RankingPagesParseIntoTheBandLists()
        {
            string url = "rankings.example/2_way_wspr_reports/index";
            // The "-40m" page fills rlists[4]. The row ranked "--" is a header and is left out.
            serve(url + "-40m.html", Encoding.ASCII.GetBytes(page("40m December",
                "<tr> 1 523 <a href=\"x\">ZZ3EF-IO91</a>\n<tr> -- 5 <a href=\"x\">HEAD-ER</a>\n<tr> 2 97 <a href=\"x\">YY2CD-JN58</a>\n")));
            // The all-bands page has an extra word between the spot count and the link and still
            // parses. It fills rlists[16].
            serve(url + ".html", Encoding.ASCII.GetBytes(page("all bands", " 1 900 x <a href=\"x\">XX1AB-JO31</a>\n")));
            ranking rk = idle<ranking>();
            call(rk, "pollAll");

            // Each list holds the title and two header lines, then rows with the rank
            // right-aligned to 8 characters, the spots to 10 and the call-locator to 20.
            Assert.Equal(new List<string> { " 40m December", " Ranking     Spots     Callsign-QTHloc", " -------     -----     ---------------",
                "       1       523          ZZ3EF-IO91", "       2        97          YY2CD-JN58" }, rk.rlists[4]);
            Assert.Equal("       1       900          XX1AB-JO31", rk.rlists[16][3]);
            // A band whose page is not served stays empty.
            Assert.Empty(rk.rlists[6]);
            Assert.True(rk.list_all_avail);
        }

        [Fact]
        public void TwoWaySpotsOfBothStationsAreCompared()
        {
            DateTime now = DateTime.UtcNow;
            // The spots are a minute old, which is inside a window that runs until now with
            // rankuntilnow.
            long t = unix(now.AddSeconds(-60));
            List<CallListEntry> l = new List<CallListEntry>();
            // XX1AB: two-way with ZZ3EF and, portable both ways, WW4GH; one-way with QQ5IJ. YY2CD: two-way with ZZ3EF.
            foreach (string s in new string[] {
                "XX1AB,JO31km,ZZ3EF,IO91wm", "ZZ3EF,IO91wm,XX1AB,JO31km", "XX1AB,JO31km,DL/WW4GH,JN58td", "WW4GH-p,JN58td,XX1AB,JO31km",
                "QQ5IJ,FN31pr,XX1AB,JO31km", "YY2CD,JN58td,ZZ3EF,IO91wm", "ZZ3EF,IO91wm,YY2CD,JN58td" })
            {
                string[] f = s.Split(',');
                CallListEntry c = new CallListEntry();
                // Fields go spot id, time, reporter, reporter's locator, SNR, frequency, call,
                // call's locator. 7.0401 MHz puts every spot on 40 m, the band that ranktrack 4
                // picks.
                c.setDownloadString("1," + t + "," + f[0] + "," + f[1] + ",-10,7.040100," + f[2] + "," + f[3] + ",23,0,500,90,7,2.6,0");
                l.Add(c);
            }
            SpotStore.WriteData(l, "test");
            info.rankuntilnow = true;
            info.ranktrack = 4;
            ranking rk = idle<ranking>();

            info.rankmode = "MY";
            call(rk, "DiffRank");
            Assert.True(rk.ranktextready);
            // XX1AB's 2-way partners are ZZ3EF and WW4GH, with DL/ and -p stripped so that both
            // directions match. QQ5IJ counts only one way. The partners are sorted by call.
            Assert.Contains("QRG: 40 m\r\nnumber: 2\r\n\r\nWW4GH JN58td\r\nZZ3EF IO91wm\r\n", rk.ranktext);
            Assert.Equal(2, info.my2wayanz);
            Assert.Equal(1, info.ur2wayanz);

            info.rankmode = "UR";
            call(rk, "DiffRank");
            Assert.Contains("number: 1\r\n\r\nZZ3EF IO91wm\r\n", rk.ranktext);

            info.rankmode = "DIFF";
            call(rk, "DiffRank");
            // DIFF lists for each station the partners the other has and it lacks, with "---" when
            // it lacks none. YY2CD lacks WW4GH.
            Assert.Contains("XX1AB (2) missing:\r\n\r\n---\r\n", rk.ranktext);
            Assert.Contains("YY2CD (1) missing:\r\n\r\nWW4GH JN58td\r\n", rk.ranktext);

            // another band has none
            info.ranktrack = 6;
            info.rankmode = "MY";
            call(rk, "DiffRank");
            // Band 6 holds no spots, so the text says so instead of listing partners.
            Assert.Contains("no 2-way spots", rk.ranktext);
        }
    }
}
