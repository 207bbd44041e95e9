/*
 * Keeps per-band two-way WSPR ranking tables downloaded from a web page. It also builds a text
 * comparison of the two-way spots of info.callsign and info.friendcallsign from the local spot
 * store. A background thread started by the constructor drives both jobs: it downloads all 17
 * pages hourly or when info.loadrank is set, and reruns DiffRank every five minutes or when
 * info.loadrankdiff is set. Tables land in rlists, with indexes 0..15 per band and 16 for the
 * overall page. The comparison goes to ranktext, and ranktextready is raised after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace wsprlinux
{
    class ranking
    {
        Thread getwebrankthread;

        public bool list_all_avail = false;
        public bool ranktextready = false;

        /// <summary>
        /// One list per page, in the order pollAll downloads them. Each holds an optional title
        /// line, two header lines and one padded row per ranked station.
        /// </summary>
        public List<string>[] rlists = new List<string>[17];

        public string ranktext = " ";

        /// <summary>
        /// The thread starts as soon as the object exists. Stop only joins it, so info.RunThread
        /// has to become false first or Stop waits.
        /// </summary>
        public ranking()
        {
            for (int i = 0; i < 17; i++)
            {
                rlists[i] = new List<string>(100);
            }
            getwebrankthread = new Thread(webrankloop);
            getwebrankthread.Name = "Ranking-Handler";
            getwebrankthread.Start();
        }

        public void Stop()
        {
            getwebrankthread.Join();
        }

        private void webrankloop()
        {
            // i starts at 1, so the first download happens only on the hourly tick or when
            // info.loadrank is set.
            Thread.Sleep(1000);
            int i = 1;
            while (info.RunThread)
            {
                // Each pass sleeps about 100 ms, so i counts tenths of a second. The hourly download
                // and a manual reload reset i to 1, which restarts both intervals.
                Thread.Sleep(100);
                if (i % (3600 * 10) == 0) // each 3600000 ms
                {
                    pollAll();
                    info.loadrank = false;
                    // Resetting i before the 300 s check below means a pass that downloads does
                    // not also run DiffRank.
                    i = 1;
                }
                if (i % (300 * 10) == 0) // each 300000 ms
                {
                    DiffRank();
                    info.loadrank = false;
                }
                if (info.loadrank)
                {
                    // The 2 s pause comes before the download; a loadrank request always rebuilds
                    // ranktext as well.
                    Thread.Sleep(2000);
                    pollAll();
                    DiffRank();
                    info.loadrank = false;
                    i = 1;
                }
                if (info.loadrankdiff)
                {
                    // Rebuilds only the text from the stored spots, without downloading.
                    DiffRank();
                    info.loadrankdiff = false;
                }
                i++;
            }

        }

        /// <summary>
        /// Downloads one page after another on the ranking thread. Each page goes to a fixed index,
        /// in the same band order as the info.ranktrack cases in DiffRank.
        /// </summary>
        private void pollAll()
        {
            string url_2010 = "http://rankings.example/2_way_wspr_reports/index";
            info.diag("RANKING", "START downloading ranking from XX9RNK");
            pollWspr(url_2010 + "-lf-vlf.html", 0);
            pollWspr(url_2010 + "-160m.html", 1);
            pollWspr(url_2010 + "-80m.html", 2);
            pollWspr(url_2010 + "-60m.html", 3);
            pollWspr(url_2010 + "-40m.html", 4);
            pollWspr(url_2010 + "-30m.html", 5);
            pollWspr(url_2010 + "-20m.html", 6);
            pollWspr(url_2010 + "-17m.html", 7);
            pollWspr(url_2010 + "-15m.html", 8);
            pollWspr(url_2010 + "-12m.html", 9);
            pollWspr(url_2010 + "-10m.html", 10);
            pollWspr(url_2010 + "-6m.html", 11);
            pollWspr(url_2010 + "-4m.html", 12);
            pollWspr(url_2010 + "-2m.html", 13);
            pollWspr(url_2010 + "-70cm.html", 14);
            pollWspr(url_2010 + "-23cm.html", 15);
            pollWspr(url_2010 + ".html", 16);
            info.diag("RANKING", "FINISHED downloading ranking from XX9RNK");
            // A parsed page always holds at least two header lines, so the flag turns true once
            // the overall page has been parsed, even with no rows. A failed download leaves the
            // list and the flag as they were, because only parse clears a list.
            if (rlists[16].Count > 0)
                list_all_avail = true;
        }

        // quote a value for use inside a double-quoted SQL string
        private static string sqlquote(string s)
        {
            if (s == null)
                return "";
            // Removes backslashes and doubles each double quote, so ab"c becomes ab""c and the
            // quote stays inside the "..." literal the value is placed in; null becomes empty.
            return s.Replace("\\", "").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Compares two-way spots of info.callsign and info.friendcallsign for the band in
        /// info.ranktrack. The result goes to ranktext, then ranktextready is set.
        /// </summary>
        private void DiffRank()
        {
            // With info.rankuntilnow false, the upper bound is today's UTC midnight, so today's
            // spots are left out. The lower bound is always the first day of the current UTC
            // month.
            DateTime utcnow = DateTime.UtcNow;
            DateTime now = utcnow;
            if (!info.rankuntilnow)
            {
                now = new DateTime(utcnow.Year, utcnow.Month, utcnow.Day);
            }
            DateTime month = new DateTime(utcnow.Year, utcnow.Month, 1);

            // convert timestamp to big
            long thismonth = month.Ticks / 100000000;
            // Ticks count 100 ns, so dividing by 10^8 gives 10-second units. The datetime column
            // is compared against these numbers and has to be stored in the same units for the
            // range to hold.
            long nowday = now.Ticks / 100000000;

            DataTable dtAllTXwithLOC = null;
            DataTable dtAllRXwithLOC = null;
            DataTable dtAllMateTXwithLOC = null;
            DataTable dtAllMateRXwithLOC = null;

            // srting for db
            string band_insertstr = "23";

            // info.ranktrack 0..16 follows the rlists order; any other value keeps the default
            // "23".
            switch (info.ranktrack)
            {
                case 0:
                    band_insertstr = "2200/630";
                    break;
                case 1:
                    band_insertstr = "160";
                    break;
                case 2:
                    band_insertstr = "80";
                    break;
                case 3:
                    band_insertstr = "60";
                    break;
                case 4:
                    band_insertstr = "40";
                    break;
                case 5:
                    band_insertstr = "30";
                    break;
                case 6:
                    band_insertstr = "20";
                    break;
                case 7:
                    band_insertstr = "17";
                    break;
                case 8:
                    band_insertstr = "15";
                    break;
                case 9:
                    band_insertstr = "12";
                    break;
                case 10:
                    band_insertstr = "10";
                    break;
                case 11:
                    band_insertstr = "6";
                    break;
                case 12:
                    band_insertstr = "4";
                    break;
                case 13:
                    band_insertstr = "2";
                    break;
                case 14:
                    band_insertstr = "70";
                    break;
                case 15:
                    band_insertstr = "23";
                    break;
                case 16:
                    band_insertstr = "ALL";
                    break;
            }
            // beutify band string
            string rb = band_insertstr;
            // define db search term
            band_insertstr = info.makeSpotFreq(band_insertstr);

            //------------------ make comparision lists ---------------------
            dtAllTXwithLOC = SpotStore.ReadDataTable("select callsign,qthloc FROM SPOTS where reporter LIKE \"" + sqlquote(info.callsign) + "%\" AND datetime > \"" + thismonth + "\" AND datetime < \"" + nowday + "\" " + band_insertstr + " GROUP BY callsign,qthloc");
            // In each pair, the first query lists stations the given call heard as reporter, and
            // the second lists stations that heard it. LIKE with a trailing % also matches longer
            // calls that begin with it. Each row becomes one "CALL LOCATOR" string below.
            dtAllRXwithLOC = SpotStore.ReadDataTable("select reporter,rptr_qthloc FROM SPOTS where callsign LIKE \"" + sqlquote(info.callsign) + "%\" AND datetime > \"" + thismonth + "\" AND datetime < \"" + nowday + "\" " + band_insertstr + " GROUP by reporter,rptr_qthloc");
            dtAllMateTXwithLOC = SpotStore.ReadDataTable("select callsign,qthloc FROM SPOTS where reporter LIKE \"" + sqlquote(info.friendcallsign) + "%\" AND datetime > \"" + thismonth + "\" AND datetime < \"" + nowday + "\" " + band_insertstr + " GROUP BY callsign,qthloc");
            dtAllMateRXwithLOC = SpotStore.ReadDataTable("select reporter,rptr_qthloc FROM SPOTS where callsign LIKE \"" + sqlquote(info.friendcallsign) + "%\" AND datetime > \"" + thismonth + "\" AND datetime < \"" + nowday + "\" " + band_insertstr + " GROUP by reporter,rptr_qthloc");

            // A null table from any of the four queries ends the pass with "no spots"; empty
            // tables carry on and give zero matches.
            if (dtAllTXwithLOC == null ||
                dtAllRXwithLOC == null ||
                dtAllMateTXwithLOC == null ||
                dtAllMateRXwithLOC == null)
            {
                ranktext = "no spots";
                ranktextready = true;
                return;
            }
            //------------------ fillup search lists ------------------
            List<string> txwithLOCmy = new List<string>();
            List<string> rxwithLOCmy = new List<string>();

            List<string> txwithLOCfriend = new List<string>();
            List<string> rxwithLOCfriend = new List<string>();

            foreach (DataRow dr in dtAllTXwithLOC.Rows)
            {
                txwithLOCmy.Add(dr[0].ToString() + " " + dr[1].ToString());
            }
            foreach (DataRow dr in dtAllRXwithLOC.Rows)
            {
                rxwithLOCmy.Add(dr[0].ToString() + " " + dr[1].ToString());
            }
            foreach (DataRow dr in dtAllMateTXwithLOC.Rows)
            {
                txwithLOCfriend.Add(dr[0].ToString() + " " + dr[1].ToString());
            }
            foreach (DataRow dr in dtAllMateRXwithLOC.Rows)
            {
                rxwithLOCfriend.Add(dr[0].ToString() + " " + dr[1].ToString());
            }

           


            // clean all that callsign things
            for (int i = 0; i < txwithLOCmy.Count; i++)
            {
                // Calls are reduced to their base form, so "XX/CALL JO31" becomes "CALL JO31".
                // This lets the same station match across lists despite prefixes or /P.
                txwithLOCmy[i] = cleancall(txwithLOCmy[i], "", null);
            }
            for (int i = 0; i < rxwithLOCmy.Count; i++)
            {
                rxwithLOCmy[i] = cleancall(rxwithLOCmy[i], info.callsign, txwithLOCmy);
            }

            // clean all that callsign things
            for (int i = 0; i < txwithLOCfriend.Count; i++)
            {
                txwithLOCfriend[i] = cleancall(txwithLOCfriend[i], "", null);
            }
            for (int i = 0; i < rxwithLOCfriend.Count; i++)
            {
                rxwithLOCfriend[i] = cleancall(rxwithLOCfriend[i], info.friendcallsign, txwithLOCfriend);
            }

            // convert gggggg qthlocs to gggg
            for (int i = 0; i < txwithLOCmy.Count; i++)
            {
                int index = txwithLOCmy[i].IndexOf(' ');
                // Length minus the space index counts the space plus the locator, so a value under
                // 6 means a locator of at most four characters. Entries in the opposite list with
                // the same call and a longer locator are cut to match, so "CALL JO31KM" becomes
                // "CALL JO31".
                if ((index >= 0) && (txwithLOCmy[i].Length - index) < 6)
                {
                    makeshortqthloc(rxwithLOCmy, txwithLOCmy[i]);
                }
            }
            for (int i = 0; i < rxwithLOCmy.Count; i++)
            {
                int index = rxwithLOCmy[i].IndexOf(' ');
                if ((index >= 0) && (rxwithLOCmy[i].Length - index) < 6)
                {
                    makeshortqthloc(txwithLOCmy, rxwithLOCmy[i]);
                }
            }
            for (int i = 0; i < txwithLOCfriend.Count; i++)
            {
                int index = txwithLOCfriend[i].IndexOf(' ');
                if ((index >= 0) && (txwithLOCfriend[i].Length - index) < 6)
                {
                    makeshortqthloc(rxwithLOCfriend, txwithLOCfriend[i]);
                }
            }
            for (int i = 0; i < rxwithLOCfriend.Count; i++)
            {
                int index = rxwithLOCfriend[i].IndexOf(' ');
                if ((index >= 0) && (rxwithLOCfriend[i].Length - index) < 6)
                {
                    makeshortqthloc(txwithLOCfriend, rxwithLOCfriend[i]);
                }
            }

            // match TX RX
            List<string> mymatches = txwithLOCmy.Intersect(rxwithLOCmy).Distinct().ToList();
            // A two-way spot is an entry found in both the heard and the hearing list, so call and
            // locator must agree after the shortening above.
            List<string> friendmatches = txwithLOCfriend.Intersect(rxwithLOCfriend).Distinct().ToList();


            // convert gggggg qthlocs to gggg
            for (int i = 0; i < mymatches.Count; i++)
            {
                // The same shortening between the two result lists keeps locator precision from
                // making one station look different in the comparison below.
                int index = mymatches[i].IndexOf(' ');
                if ((index >= 0) && (mymatches[i].Length - index) < 6)
                {
                    makeshortqthloc(friendmatches, mymatches[i]);
                }
            }
            for (int i = 0; i < friendmatches.Count; i++)
            {
                int index = friendmatches[i].IndexOf(' ');
                if ((index >= 0) && (friendmatches[i].Length - index) < 6)
                {
                    makeshortqthloc(mymatches, friendmatches[i]);
                }
            }

            // clean mylist from duplicates
            List<string> mymatchescleaned = new List<string>();
            // Keeps only the first entry per callsign, so a station seen with two locators is
            // listed once; entries without a space are always kept.
            for (int i = 0; i < mymatches.Count; i++)
            {
                bool add = true;
                int ind;
                string split1 = "";
                ind = mymatches[i].IndexOf(' ');
                if (ind >= 0)
                {
                    split1 = mymatches[i].Substring(0, ind);
                    for (int j = 0; j < mymatchescleaned.Count; j++)
                    {
                        int ind2 = mymatchescleaned[j].IndexOf(' ');
                        string split2 = mymatchescleaned[j].Substring(0, ind2);
                        if (split1 == split2)
                        {
                            add = false;
                            break;
                        }
                    }
                }
                if (add)
                    mymatchescleaned.Add(mymatches[i]);
            }

            // clean friendlist from duplicates
            List<string> friendmatchescleaned = new List<string>();
            for (int i = 0; i < friendmatches.Count; i++)
            {
                bool add = true;
                int ind;
                string split1 = "";
                ind = friendmatches[i].IndexOf(' ');
                if (ind >= 0)
                {
                    split1 = friendmatches[i].Substring(0, ind);
                    for (int j = 0; j < friendmatchescleaned.Count; j++)
                    {
                        int ind2 = friendmatchescleaned[j].IndexOf(' ');
                        string split2 = friendmatchescleaned[j].Substring(0, ind2);
                        if (split1 == split2)
                        {
                            add = false;
                            break;
                        }
                    }
                }
                if (add)
                    friendmatchescleaned.Add(friendmatches[i]);
            }



            // Except compares whole strings: diffmymatches holds own two-way stations the friend
            // lacks, and difffriendmatches holds the friend's stations the own call lacks.
            List<string> diffmymatches = mymatchescleaned.Except(friendmatchescleaned).ToList();
            List<string> difffriendmatches = friendmatchescleaned.Except(mymatchescleaned).ToList();

            DateTime ndt = DateTime.UtcNow;
            // UTC time, formatted with the current culture's short date and time patterns.
            string ds = ndt.ToShortDateString() + " " + ndt.ToShortTimeString();
            string thisState = "";
            // rankmode picks one of three reports; any other value leaves ranktext empty while the
            // counts below are still updated.
            if (info.rankmode == "MY")
            {
                thisState = " 2way Spots: " + info.callsign + "\r\n";
                thisState += ds + "\r\n";
                thisState += "QRG: " + rb;
                // Band labels 70 and 23 are centimetre bands; all others are metres.
                if (rb == "70" || rb == "23")
                {
                    thisState += " cm\r\n\r\n";
                }
                else
                {
                    thisState += " m\r\n";
                }
                thisState += "number: " + mymatchescleaned.Count + "\r\n\r\n";
                if (mymatchescleaned.Count > 0)
                {
                    mymatchescleaned.Sort();
                    foreach (string s in mymatchescleaned)
                    {
                        thisState += s + "\r\n";
                    }
                }
                else
                {
                    thisState += "no 2-way spots\r\n";
                }

            }
            // Both counts are published on every pass, whatever the mode.
            info.my2wayanz = mymatchescleaned.Count;
            info.ur2wayanz = friendmatchescleaned.Count;
            if (info.rankmode == "UR")
            {
                thisState = friendmatchescleaned.Count + " 2way Spots: " + info.friendcallsign + "\r\n";
                thisState += ds + "\r\n";
                thisState += "QRG: " + rb;
                if (rb == "70" || rb == "23")
                {
                    thisState += " cm\r\n\r\n";
                }
                else
                {
                    thisState += " m\r\n";
                }
                thisState += "number: " + friendmatchescleaned.Count + "\r\n\r\n";

                if (friendmatchescleaned.Count > 0)
                {
                    friendmatchescleaned.Sort();
                    foreach (string s in friendmatchescleaned)
                    {
                        thisState += s + "\r\n";
                    }
                }
                else
                {
                    thisState += "no 2-way spots\r\n";
                }
            }
            if (info.rankmode == "DIFF")
            {
                thisState = "Missing 2way Spots\r\n" + info.callsign + " vs. " + info.friendcallsign + "\r\n";
                thisState += ds + "\r\n";
                thisState += "QRG: " + rb;
                if (rb == "70" || rb == "23")
                {
                    thisState += " cm\r\n\r\n";
                }
                else
                {
                    thisState += " m\r\n\r\n";
                }
                // Under the own call appear the friend's stations it lacks, and under the friend's
                // call the reverse.
                thisState += info.callsign + " (" + mymatchescleaned.Count + ") missing:\r\n\r\n";
                if (difffriendmatches.Count > 0)
                {
                    foreach (string s in difffriendmatches)
                    {
                        thisState += s + "\r\n";
                    }
                }
                else
                {
                    thisState += "---\r\n";
                }
                thisState += "\r\n" + info.friendcallsign + " (" + friendmatchescleaned.Count + ") missing:\r\n\r\n";

                if (diffmymatches.Count > 0)
                {
                    foreach (string s in diffmymatches)
                    {
                        thisState += s + "\r\n";
                    }
                }
                else
                {
                    thisState += "---\r\n";
                }
            }
            ranktext = thisState;
            ranktextready = true;
        }

        /// <summary>
        /// Cuts, in place, every list entry that starts with callqth down to exactly its length;
        /// other entries stay as they are.
        /// </summary>
        private void makeshortqthloc(List<string> list, string callqth)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // if match
                if (list[i].Length >= callqth.Length && list[i].Substring(0, callqth.Length) == callqth)
                {
                    list[i] = list[i].Substring(0, callqth.Length);
                }
            }
        }

        /// <summary>
        /// Strips prefixes and suffixes from the call in a "CALL LOCATOR" entry and returns the
        /// rebuilt entry. Input that does not split into exactly two space-separated parts comes
        /// back unchanged.
        /// </summary>
        private string cleancall(string callqthloc, string mycall, List<string> rxlist)
        {
            string call = "";
            string loq = "";
            string[] split;
            split = callqthloc.Split(' ');
            if (split.Length != 2)
                return callqthloc;

            call = split[0];
            loq = split[1];
            int ind = 0; // index of delimiters
            // if my call or friends call is in the call list dont cut..slashes/minus..can be portable
            if (callqthloc.Contains(info.callsign) || callqthloc.Contains(info.friendcallsign))
            {
                // Entries containing the own or friend call are split at '/' or any '-'; all other
                // entries only at '/' or "-p". Without such a delimiter the entry is returned as
                // it was.
                ind = call.IndexOf('/');
                if (ind < 0)
                    ind = call.IndexOf('-');
                if (ind < 0)
                    //                       join now
                    return call + " " + loq;
            }
            else
            {
                // normal call cut and look for P
                ind = call.IndexOf('/');
                if (ind < 0)
                    ind = call.IndexOf("-p");
                if (ind < 0)
                    //                       join now
                    return call + " " + loq;
            }
            // copy string before and aftger indizies
            int n = call.Length;
            // A one-character call is returned unchanged, and a delimiter at the start or end is
            // just dropped.
            if (n == 1)
                return call + " " + loq;
            if (ind == 0 && n > 0)
                return call.Substring(1, n - 1) + " " + loq;
            if (ind == n - 1)
                return (call.Substring(0, n - 1)) + " " + loq;

            // Otherwise the longer side is kept, and on a tie the part after the delimiter:
            // "XX/CALL" keeps "CALL", and "CALL/P" or "CALL-p" keeps "CALL".
            string b = call.Substring(0, ind);
            string f = call.Substring(ind + 1);
            // one is longer, take it and send ir back
            if (b.Length > f.Length)
            {
                return b + " " + loq;
            }
            else
            {
                return f + " " + loq;
            }
        }

        /// <summary>
        /// Returns false without downloading once info.RunThread is false, which lets a shutdown
        /// skip the remaining pages of pollAll. A download failure is logged and leaves
        /// rlists[listidx] untouched. An exception thrown by parse after clearing is also caught
        /// here and leaves the list partly filled.
        /// </summary>
        private bool pollWspr(String url, int listidx)
        {
            if (!info.RunThread)
                return false;
            try
            {
                webdownloader wd = new webdownloader();
                string s = wd.download_website(url, 60000);
                if (s == null)
                {
                    info.diag("RANKING", "no spot data received");
                    return false;

                }
                parse(s, listidx);
                return true;
            }
            catch
            {
                info.diag("RANKING", "error: cannot poll wsprnet.org");
                return false;
            }
        }

        /// <summary>
        /// Rebuilds rlists[listidx] from the HTML text line by line. It adds the first
        /// &lt;title&gt; line's text after " - ", two header lines, then one row for each line
        /// containing " &lt;a href=\"" whose rank field is a positive integer.
        /// </summary>
        private void parse(string s, int listidx)
        {
            string[] sl;
            sl = s.Split('\n');

            rlists[listidx].Clear();

            // get band / month
            try
            {
                foreach (string ss in sl)
                {
                    if (ss.Contains("<title>"))
                    {
                        int i1 = ss.IndexOf(" - ");
                        int i2 = ss.IndexOf("</");
                        // Starting at i1 + 2 keeps the space after the dash; if either marker is
                        // missing, Substring throws and the catch skips the title.
                        string rb = ss.Substring(i1 + 2, i2 - i1 - 2);
                        rlists[listidx].Add(rb);
                        break;
                    }
                }
            }
            catch { }


            rlists[listidx].Add("Ranking".PadLeft(8) + "Spots".PadLeft(10) + "Callsign-QTHloc".PadLeft(20));
            rlists[listidx].Add("-------".PadLeft(8) + "-----".PadLeft(10) + "---------------".PadLeft(20));

            foreach (string ss in sl)
            {
                // look for start
                if (ss.Contains(" <a href=\""))
                {

                    // Fields are separated by blanks. Band pages carry the rank in field 1 and
                    // spots in field 2, the overall page (index 16) in fields 0 and 1, and field 4
                    // holds the link with the call.
                    string[] split = ss.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // rank 
                    string c = split[1];
                    if (listidx == 16)
                        c = split[0];
                    try
                    {
                        // Ranks that are not numbers or are below 1 drop the line.
                        if (Convert.ToInt32(c) < 1)
                            continue;
                    }
                    catch
                    {
                        continue;
                    }
                    // spot num
                    string spots = split[2];
                    // call qthloc
                    string cl = split[4];
                    if (listidx == 16)
                        spots = split[1];
                    // everything in between > <
                    string qthclean = cl.Split(new char[] { '>', '<' })[1];

                    // The call text comes from between the first '>' and the next '<' of field 4.
                    // Columns are right-aligned to widths 8, 10 and 20 to sit under the header.
                    string t = c.PadLeft(8) + spots.PadLeft(10) + qthclean.PadLeft(20);
                    rlists[listidx].Add(t);
                }
            }

        }
    }

    /// <summary>
    /// WebClient whose requests get a timeout in milliseconds, 10000 by default. GetWebRequest
    /// applies the current value to each new request, so a change takes effect on the next
    /// download.
    /// </summary>
    public class MyWebRankClient : System.Net.WebClient
    {
        // Timeout in milliSeconds
        public int Timeout;
        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.WebRequest w = base.GetWebRequest(address);
            if (w != null)
                w.Timeout = Timeout;
            return w;
        }
        public MyWebRankClient()
        {
            this.Timeout = 10000;
        }
    }
}
