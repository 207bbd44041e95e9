/*
 * Keeps per-band switches for receive, transmit and tuning, indexed like bandname, and picks the
 * band for the next receive or transmit period. getNextBand first consumes a one-shot band set by
 * setNextActiveBand. Otherwise it steps round-robin through the enabled bands after the last one
 * used. Write and Read persist the three arrays as 51 lines of "1" or "0" in band order.
 */
using System.IO;
using System.Windows.Forms;

namespace wsprlinux
{
    public static class hopinfo
    {
        // arrays for RX, TX and TUNE are same size and order

        public static bool[] rx = new bool[17];
        public static bool[] tx = new bool[17];
        public static bool[] tuning = new bool[17];
        /// <summary>
        /// Last band returned for each direction. Starting at -1 makes the first scan begin at
        /// index 0.
        /// </summary>
        static int lastband = -1;
        static int lasttxband = -1;

        public static int nextband = -1;
        public static int nexttxband = -1;

        /// <summary>
        /// mode false picks an RX band, true a TX band. Example: RX is enabled at 3 and 7 and
        /// lastband is 7; the scan checks 8 to 16, wraps to 0 and returns 3. With nothing enabled
        /// and nothing pending, it returns -1 and leaves the last band unchanged.
        /// </summary>
        public static int getNextBand(bool mode)
        {
            if (!mode)
            {
                // RX
                if (nextband != -1)     // if single, non scan
                {
                    lastband = nextband;
                    nextband = -1;
                    info.diag("HOPPING", "RX actual band " + bandname[lastband]);
                    return lastband;
                }

                int nb = lastband + 1;
                if (nb >= 17)
                    nb = 0;

                bool scanline = false;
                for (int k = 0; k < 17; k++)
                {
                    if (rx[nb])
                    {
                        scanline = true;
                        break;
                    }
                    else
                    {
                        nb++;
                        if (nb >= 17)
                            nb = 0;
                    }
                }
                if (scanline)
                {
                    lastband = nb;
                    info.diag("HOPPING", "RX next band " + bandname[lastband]);
                    return nb;
                }

            }
            else        // TX
            {
                if (nexttxband != -1)     // if single, non scan
                {
                    lasttxband = nexttxband;
                    nexttxband = -1;
                    info.diag("HOPPING", "TX actual band " + bandname[lasttxband]);
                    return lasttxband;
                }

                int nb = lasttxband + 1;        
                if (nb >= 17)
                    nb = 0;

                bool scanline = false;
                for (int k = 0; k < 17; k++)
                {
                    if (tx[nb])     
                    {
                        scanline = true;
                        break;
                    }
                    else
                    {
                        nb++;
                        if (nb >= 17)
                            nb = 0;
                    }
                }
                if (scanline)
                {
                    lasttxband = nb;
                    info.diag("HOPPING", "TX next band " + bandname[lasttxband]);
                    return nb;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the lowest-index enabled RX band name, else the lowest TX one, else "40".
        /// </summary>
        public static string getFirstBand()
        {
            for (int k = 0; k < 17; k++)
            {
                if (rx[k])
                    return bandname[k];
            }
            // no RX band found
            for (int k = 0; k < 17; k++)
            {
                if (tx[k])
                    return bandname[k];
            }
            return "40";     // default, normally unrechable
        }

        public static int getBandIdx(string band)
        {
            for (int k = 0; k < 17; k++)
            {
                if (band == bandname[k])
                    return k;
            }
            // Index 5 is "40", matching the fallback of getFirstBand.
            return 5;   // default;
        }

        public static void setclrBand(int bandidx, bool onoff, bool rxsel)
        {
            if (rxsel)
                rx[bandidx] = onoff;
            else
                tx[bandidx] = onoff;
        }

        /// <summary>
        /// A pending one-shot band counts as receiving even when no RX switch is set.
        /// </summary>
        public static bool doRX()
        {
            for (int k = 0; k < 17; k++)
            {
                if (rx[k])
                    return true;
            }
            if (nextband != -1)
                return true;

            return false;
        }

        public static bool doTX()
        {
            for (int k = 0; k < 17; k++)
            {
                if (tx[k])
                    return true;
            }
            if (nexttxband != -1)
                return true;

            return false;
        }

        /// <summary>
        /// 0 clears RX, 1 clears TX, and any other value clears the tuning switches.
        /// </summary>
        public static void clearLine(int txrx)
        {
            for (int k = 0; k < 17; k++)
            {
                if (txrx == 0)
                    rx[k] = false;
                else if (txrx == 1)
                    tx[k] = false;
                else
                    tuning[k] = false;
            }
        }

        public static void setNextActiveBand(int bandidx, int rxtx)
        {
            // set only a forced single band for decoding, otherwise use lineRX/lineTX
            if (rxtx == 0)
            {
                // When no RX band is enabled and none is pending, the chosen band is also switched
                // on, so doRX then reports receiving. Setting one direction cancels any pending
                // band of the other.
                if (!doRX())
                    rx[bandidx] = true;
                nextband = bandidx;         // next RX band
                nexttxband = -1;            // do a RX band now
            }
            else
            {   // next TX band
                nexttxband = bandidx;
                nextband = -1;              // do a TX band now
            }
        }

        /// <summary>
        /// Each band takes three lines in the order rx, tx, tuning; Read depends on exactly this
        /// interleaving.
        /// </summary>
        public static void Write(StreamWriter sw)
        {
            for (int i = 0; i < 17; i++)
            {
                sw.WriteLine((rx[i] == true) ? "1" : "0");
                sw.WriteLine((tx[i] == true) ? "1" : "0");
                sw.WriteLine((tuning[i] == true) ? "1" : "0");
            }
        }

        /// <summary>
        /// Missing lines read as " " and therefore as false, so a short file clears the remaining
        /// switches instead of failing.
        /// </summary>
        public static void Read(StreamReader sr)
        {
            for (int i = 0; i < 17; i++)
            {
                try
                {
                    rx[i] = (ReadString(sr) == "1") ? true : false;
                }
                catch { }
                try
                {
                    tx[i] = (ReadString(sr) == "1") ? true : false;
                }
                catch { }
                try
                {
                    tuning[i] = (ReadString(sr) == "1") ? true : false;
                }
                catch { }
            }
        }
        private static string ReadString(StreamReader sr)
        {
            string line = sr.ReadLine();
            if (line != null)
                return line;

            return " ";
        }

        // hop info für die Anzeige der Scanbänder
        public static string[] bandname = new string[17] { "2200", "630", "160", "80", "60", "40", "30", "20", "17", "15", "12", "10", "6", "4", "2", "70", "23" };


    }
}
