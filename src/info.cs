/*
 * Holds the state shared by the window and the worker threads: request and ready flags that one
 * side sets and the other clears, the user settings, and figure arrays that other code fills and
 * the window shows. readConfig and writeConfig keep the settings in one fixed line order followed
 * by hopinfo's band lines, so the two lists must stay matched. The helpers turn 10-second time
 * units into text, map frequencies to band indexes and SQL conditions, and build paths under the
 * data folder, creating the folders they need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace wsprlinux
{
    /// <summary>
    /// Settings, flags and figures shared by the window and the threads.
    /// </summary>
    public static class info
    {
        // requests and states between the window and the threads
        public static bool RunThread = true;
        /// <summary>
        /// Set at the end of readConfig whether or not a config file was found.
        /// </summary>
        public static bool configRead = false;
        /// <summary>
        /// The window sets calc_untilnow, updateSpan, loadrank and loadrankdiff as requests.
        /// newdata is read and cleared by the window's timer.
        /// </summary>
        public static bool calc_untilnow, updateSpan, updatehist, loadrank, loadrankdiff, newdata;
        /// <summary>
        /// Each of these decides whether historyText in the window prints its part of the figures.
        /// Nothing in this class resets them.
        /// </summary>
        public static bool spotsactmonth_ready, spotlast12month_ready, spotperyear_ready, spotsbands_ready, spotsqthloc_ready;
        public static bool largeWFisopen, tempbitmap, getbitmap, fpicavail, sendPic;
        public static bool use_mysql, diffonly, rankuntilnow, multicolor, showdata, pttrev;

        // settings
        public static string callsign = "";
        public static string friendcallsign1 = "", friendcallsign2 = "", friendcallsign3 = "";
        public static string friendcallsign = "";
        public static string mylocator = "";
        public static string mysql_ipaddress = "127.0.0.1", mysql_user = "wspruser", mysql_pw = "";
        public static string wfserver_ipaddress = "203.0.113.10";
        public static int duration = 24;
        public static DateTime fromdate = DateTime.UtcNow.Date.AddDays(-7);
        public static DateTime todate = DateTime.UtcNow.Date;
        public static string spotband = "ALL";
        public static string rankmode = "MY";
        public static int ranktrack = 16;
        public static int secondWFinterval = 60;
        public static int txmode = 0;
        public static int pttmode = 0;
        public static string pttPortName = "/dev/ttyUSB0";
        public static string hopscript = "";
        /// <summary>
        /// 0 on the Win32NT platform and 1 on every other platform.
        /// </summary>
        public static int ostype = Environment.OSVersion.Platform == PlatformID.Win32NT ? 0 : 1;

        // figures: 0 until now, 1 span, 2 this month, 3 last 12 months, 10 all bands, 11.. bands, 30.. years from 2008
        static int slots = 30 + DateTime.UtcNow.Year - 2008 + 1;
        /// <summary>
        /// Each figure array has 30 + (current year − 2008) + 1 entries, with the year taken once
        /// when the type starts. In 2025 that is 48 entries, and index 47 is the year 2025.
        /// </summary>
        public static int[] myRXspots = new int[slots], urRXspots = new int[slots], myTXspots = new int[slots], urTXspots = new int[slots];
        public static int[] myRXcallsNum = new int[slots], urRXcallsNum = new int[slots], myTXcallsNum = new int[slots], urTXcallsNum = new int[slots];
        public static int[] myRXmaxdist = new int[slots], myTXmaxdist = new int[slots], urRXmaxdist = new int[slots], urTXmaxdist = new int[slots];
        /// <summary>
        /// Only two entries each, 0 until now and 1 span, matching the window's slot. They start as
        /// null, and the window checks for that before showing them.
        /// </summary>
        public static List<string>[] myRXcalls = new List<string>[2], myTXcalls = new List<string>[2], urRXcalls = new List<string>[2], urTXcalls = new List<string>[2];
        public static List<string>[] myRXqthlocs = new List<string>[2], myTXqthlocs = new List<string>[2], urRXqthlocs = new List<string>[2], urTXqthlocs = new List<string>[2];
        public static List<string>[] RXlist = new List<string>[2], TXlist = new List<string>[2];
        public static List<string> qthlist = null;
        public static string hist_waitinfo = "";
        public static int my2wayanz, ur2wayanz;
        /// <summary>
        /// First and last spot time in the database, in the same 10-second units that datum turns
        /// into text.
        /// </summary>
        public static long db_firsttime, db_lasttime;
        public static int lastdownloadday = 0;
        public static Bitmap large_wfbm = null;
        /// <summary>
        /// This is the same array object as hopinfo.bandname. getBandIndex and makeSpotFreq index
        /// bandlimits by position in this array, so its order must match the rows of bandlimits.
        /// </summary>
        public static string[] bands = hopinfo.bandname;

        // lowest and highest Hz of each band, same order as bands
        static int[,] bandlimits = new int[17, 2] {
            { 135700, 137800 }, { 472000, 479000 }, { 1800000, 2000000 }, { 3500000, 4000000 }, { 5250000, 5450000 },
            { 7000000, 7300000 }, { 10100000, 10150000 }, { 14000000, 14350000 }, { 18068000, 18168000 },
            { 21000000, 21450000 }, { 24890000, 24990000 }, { 28000000, 29700000 }, { 50000000, 54000000 },
            { 70000000, 71000000 }, { 144000000, 148000000 }, { 430000000, 440000000 }, { 1240000000, 1300000000 } };

        /// <summary>
        /// diag adds messages to this queue, and the window's timer takes them out.
        /// </summary>
        public static queue diagqueue = new queue();
        /// <summary>
        /// Program replaces this with its first argument, if one is given, before readConfig runs.
        /// </summary>
        public static string datapath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "wsprlinux");
        static string configfile = "wsprlinux.cfg";

        public static void setRXlist(int slot, List<string> lines)
        {
            // The list reference is stored as given, not copied, so later changes by the caller
            // show up here.
            RXlist[slot] = lines;
        }

        public static void setTXlist(int slot, List<string> lines)
        {
            TXlist[slot] = lines;
        }

        public static void diag(string tag, string text)
        {
            // The timestamp is UTC. The line goes both to the console and to the queue the status
            // bar reads.
            string s = DateTime.UtcNow.ToString("HH:mm:ss") + " " + tag + ": " + text;
            Console.WriteLine(s);
            diagqueue.Add(s);
        }

        // a file in the data folder, its folder made when missing
        public static string myFilePath(string name)
        {
            // The leading slash is trimmed because Path.Combine drops datapath when the second
            // part is rooted. With the trim, "/tmp/friend.pic" becomes datapath/tmp/friend.pic.
            // CreateDirectory does nothing if the folder already exists.
            string path = Path.Combine(datapath, name.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static double MyToDouble(string s)
        {
            // Accepts a comma or a dot as the decimal mark, so "14,0971" gives 14.0971. Text that
            // is not a number throws.
            return Convert.ToDouble(s.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        public static bool CheckCallsign(string call)
        {
            // After trimming, the call must be at least three letters, digits or slashes.
            // "DL1ABC/P" passes, while "K1" and null fail.
            return call != null && Regex.IsMatch(call.Trim(), "^[A-Za-z0-9/]{3,}$");
        }

        // 10-second units to UTC text
        public static string datum(long t)
        {
            // One unit is 10^8 ticks, which is 10 seconds. 1 gives 0001-01-01 00:00, and 360 gives
            // 01:00 on that day.
            return new DateTime(t * 100000000).ToString("yyyy-MM-dd HH:mm");
        }

        public static string datum(string t)
        {
            return datum(Convert.ToInt64(t));
        }

        // SQL condition on qrg for a band name; "2200/630" is both LF bands, "ALL" or "" none
        public static string makeSpotFreq(string band)
        {
            List<string> parts = new List<string>();
            foreach (string b in band.Split('/'))
            {
                // Band names that are not in the list are skipped. If none of them matches, the
                // result is an empty string.
                int i = Array.IndexOf(bands, b);
                if (i >= 0)
                    parts.Add("(qrg >= " + bandlimits[i, 0] + " AND qrg <= " + bandlimits[i, 1] + ")");
            }
            if (parts.Count == 0)
                return "";
            // "20" gives " AND ((qrg >= 14000000 AND qrg <= 14350000)) ". The leading AND lets the
            // caller append this to an existing WHERE clause.
            return " AND (" + string.Join(" OR ", parts) + ") ";
        }

        public static int getBandIndex(int qrgHz)
        {
            for (int i = 0; i < bands.Length; i++)
            {
                // Both limits are inclusive, and the first band that matches wins. 14097100 Hz
                // falls in the {14000000, 14350000} row, index 7. A frequency outside every band
                // returns -1.
                if (qrgHz >= bandlimits[i, 0] && qrgHz <= bandlimits[i, 1])
                    return i;
            }
            return -1;
        }

        // pixel offset from the map's middle, x east, y down, 2 pixels a degree at zoom 1
        public static Point LLToXY(double lon, double lat, double centerLon, double centerLat, int zoom)
        {
            // Example: lon 10 with center 0 at zoom 2 gives x = 40, and lat 50 with center 52
            // gives y = 8. The cast truncates toward zero.
            return new Point((int)((lon - centerLon) * 2 * zoom), (int)((centerLat - lat) * 2 * zoom));
        }

        public static byte[] StringToByteArray(string s)
        {
            // ASCII only. Any character outside ASCII is encoded as '?'.
            return Encoding.ASCII.GetBytes(s);
        }

        public static string ByteArrayToString(byte[] b, int start, int len)
        {
            return Encoding.ASCII.GetString(b, start, len);
        }

        public static void InsertStringToByteArray(byte[] dest, int pos, int len, string s)
        {
            byte[] b = StringToByteArray(s);
            // Copies at most len bytes. A shorter string leaves the rest of the span in dest
            // unchanged, without padding.
            Array.Copy(b, 0, dest, pos, Math.Min(len, b.Length));
        }

        // the config: one setting a line in this order, then the band lines of hopinfo
        public static void readConfig()
        {
            // If the file is missing, every setting keeps its default. If the file is short, the
            // settings after the last line keep their defaults too. A non-numeric line where a
            // number belongs throws from Convert.ToInt32.
            string fn = myFilePath(configfile);
            if (File.Exists(fn))
            {
                using (StreamReader sr = new StreamReader(fn))
                {
                    callsign = cfg(sr, callsign);
                    friendcallsign1 = cfg(sr, friendcallsign1);
                    friendcallsign2 = cfg(sr, friendcallsign2);
                    friendcallsign3 = cfg(sr, friendcallsign3);
                    friendcallsign = cfg(sr, friendcallsign);
                    mylocator = cfg(sr, mylocator);
                    // Booleans are stored as "1" or "0". Any other text reads as false.
                    use_mysql = cfg(sr, use_mysql ? "1" : "0") == "1";
                    mysql_ipaddress = cfg(sr, mysql_ipaddress);
                    mysql_user = cfg(sr, mysql_user);
                    mysql_pw = cfg(sr, mysql_pw);
                    duration = Convert.ToInt32(cfg(sr, duration.ToString()));
                    secondWFinterval = Convert.ToInt32(cfg(sr, secondWFinterval.ToString()));
                    wfserver_ipaddress = cfg(sr, wfserver_ipaddress);
                    txmode = Convert.ToInt32(cfg(sr, txmode.ToString()));
                    pttmode = Convert.ToInt32(cfg(sr, pttmode.ToString()));
                    pttrev = cfg(sr, pttrev ? "1" : "0") == "1";
                    pttPortName = cfg(sr, pttPortName);
                    hopscript = cfg(sr, hopscript);
                    // The reader is handed on after the 18 setting lines. It must be in the same
                    // position writeConfig leaves it before calling hopinfo.Write.
                    hopinfo.Read(sr);
                }
            }
            configRead = true;
        }

        static string cfg(StreamReader sr, string def)
        {
            string line = sr.ReadLine();
            // At end of file ReadLine returns null, so the current value is kept. Other lines are
            // trimmed.
            return line == null ? def : line.Trim();
        }

        public static void writeConfig()
        {
            // The file is overwritten with the 18 settings in the order readConfig expects, then
            // hopinfo's lines are added.
            using (StreamWriter sw = new StreamWriter(myFilePath(configfile)))
            {
                foreach (string s in new string[] { callsign, friendcallsign1, friendcallsign2, friendcallsign3, friendcallsign, mylocator,
                    use_mysql ? "1" : "0", mysql_ipaddress, mysql_user, mysql_pw, duration.ToString(), secondWFinterval.ToString(),
                    wfserver_ipaddress, txmode.ToString(), pttmode.ToString(), pttrev ? "1" : "0", pttPortName, hopscript })
                    sw.WriteLine(s);
                hopinfo.Write(sw);
            }
        }
    }
}
