/*
 * Computes WSPR spot statistics for the user's callsign and a friend's callsign from the spot
 * store, and writes the results into shared slots on `info`. One background thread polls about
 * every 100 ms. On each pass it refreshes the recent window and the current month, then the
 * user-chosen date span, then once a day the history per year, per band and per locator. The UI
 * reads those slots along with the `*_ready`/`newdata` flags and the two status methods. Counts,
 * maximum distances, partner lists, locators and merged spot lines come from string-built SELECT
 * queries whose time bounds are stored in 10-second units.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace wsprlinux
{
    /// <summary>
    /// Holds a timestamp paired with an integer value, both set only through the constructor.
    /// </summary>
    public class diagentry 
    {
        public long Timestamp = 0;
        public int value = 0;
        public diagentry(long d, int v) 
        {
            Timestamp = d;
            value = v;
        }
    }
    /// <summary>
    /// Owns the polling thread and every query helper. Results go straight into arrays and lists on
    /// `info`, indexed by slot: 0 is until now, 1 is the span, 2 is the current month, 3 is the
    /// last twelve months, 10 is all bands, 11 and up are single bands, and 30 and up are single
    /// years.
    /// </summary>
    class doqueries
    {
        /// <summary>
        /// Runs `querythread_loop`. It is started by the constructor and joined by `Stop`.
        /// </summary>
        private Thread querythread;

        /// <summary>
        /// The recent-window and span computations. `status_untilnow` and `status_timespan` report
        /// them as busy while they exist and have not completed.
        /// </summary>
        Task t_untilnow = null;
        Task t_span = null;
        
        /// <summary>
        /// Row cap appended as LIMIT to the partner, locator and spot-list queries.
        /// </summary>
        public int limit = 50000;

        /// <summary>
        /// True only for the first loop pass, so the recent and span results are computed once at
        /// startup without waiting for a trigger.
        /// </summary>
        private bool first = true;

        /// <summary>
        /// Both start at tick zero, so the first elapsed-time checks against them always pass.
        /// </summary>
        private DateTime lasthist = new DateTime(0);
        private DateTime lastact = new DateTime(0);
        

        /// <summary>
        /// Timestamp of the previous line built by `makeFullLine`. It persists across `get_spots`
        /// calls and across the RX and TX lists.
        /// </summary>
        private long lastd;

        /// <summary>
        /// The thread starts as soon as the object is constructed, so `info` must already hold the
        /// callsigns, band and dates it reads.
        /// </summary>
        public doqueries()
        {
            info.diag("SQL_QUERY", "Start database thread");
            this.querythread = new Thread(querythread_loop);
            this.querythread.Name = "querythread";
            this.querythread.Start();
        }

        /// <summary>
        /// Blocks until the loop sees `info.RunThread` as false, which this method does not set
        /// itself.
        /// </summary>
        public void Stop() 
        {
            this.querythread.Join();
        }
       
        /// <summary>
        /// Each pass runs the steps in a fixed order and blocks on the recent and span tasks. The
        /// history count is not awaited and can overlap the next passes.
        /// </summary>
        private void querythread_loop() 
        {
            TimeSpan span;
            
            
            while (info.RunThread) 
            {
                
                // The trigger is the first pass, an odd UTC minute at second 0, or a request via
                // `info.calc_untilnow`. With 100 ms sleeps the odd-minute test can be true on
                // several passes within that same second.
                if(t_untilnow == null || t_untilnow.IsCompleted) 
                {
                    // Calculation until now: WSPR cycle, first call or forced by live-button (drop or change parameters)
                    
                    if (this.first || (((DateTime.UtcNow.Minute & 1) == 1 && DateTime.UtcNow.Second == 0)) || info.calc_untilnow) 
                    { //every 2. minute, first time
                        
                        // The flag is cleared before starting the task, so a request made during
                        // the run triggers another run.
                        info.calc_untilnow = false;
                        t_untilnow = Task.Run(() => 
                        {
                            this.calc_until_now();
                        });

                        // Limits the month count to at most one run per 60 seconds, even when
                        // several recent-window runs start close together.
                        span = DateTime.UtcNow - lastact;
                        if(span.TotalSeconds >= 60) 
                        {
                            lastact = DateTime.UtcNow;
                            Task t_act = Task.Run(() =>
                            {
                                this.calc_actmonth();
                            });
                            t_act.Wait();   // damit nicht 2 gleichzeitige Datenbank-Anfragen laufen! 
                            t_act.Dispose();
                        }
                        
                        // The loop thread stays here until the recent-window computation finishes,
                        // so the span and history steps below never start before it.
                        t_untilnow.Wait();
                        t_untilnow.Dispose();
                        
                    }
                }
                
                // A span run is requested by `info.updateSpan` and handled synchronously like the
                // recent window. The flag is cleared only when a run actually starts.
                if (this.first || info.updateSpan) 
                {
                    if(t_span == null || t_span.IsCompleted) 
                    {
                        info.updateSpan = false;
                        t_span = Task.Run(() => 
                        {
                            this.calc_timespan();
                        });
                        t_span.Wait();
                        t_span.Dispose();
                    }
                    
                    
                }

                // History is recomputed when 24 hours have passed since the last start, or on
                // request. `lasthist` records the start time, not the finish time.
                span = DateTime.UtcNow - lasthist;
                if (span.TotalHours >= 24 || info.updatehist) 
                { // historical data is counted once a day
                    // This task is neither stored nor awaited, so `count_history` can still be
                    // running while later passes compute recent or span data.
                    Task.Run(() => 
                    {
                        this.count_history();
                    });
                    lasthist = DateTime.UtcNow;
                    info.updatehist = false;
                }

                first = false;
                // Sets the polling rate. One pass takes about 100 ms plus any query time spent
                // waiting above.
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Returns true only while a recent-window task exists and is still running.
        /// </summary>
        public bool status_untilnow() 
        {
            if(this.t_untilnow == null) return false;
            if(this.t_untilnow.IsCompleted) return false;
            return true;
        }

        /// <summary>
        /// Returns true only while a span task exists and is still running.
        /// </summary>
        public bool status_timespan() 
        {
            if(this.t_span == null) return false;
            if(this.t_span.IsCompleted) return false;
            return true;
        }

        /// <summary>
        /// Covers the last `info.duration` hours up to now and writes slot 0. For example, a
        /// duration of 24 gives the previous 24 hours.
        /// </summary>
        private void calc_until_now() 
        {
            DateTime now = DateTime.UtcNow;

            DateTime from = now - new TimeSpan(info.duration, 0, 0);
            this.calculate(from, now, "UNTILNOW");
            // Set only after `calculate` has stored every slot-0 value, so readers see a complete
            // set.
            info.newdata = true;
            
        }


        
        /// <summary>
        /// Runs the four history steps in sequence. Each sets its own ready flag, so they can be
        /// shown one by one as they finish.
        /// </summary>
        private void count_history() 
        {
            this.calc_lastyear();
            this.calc_peryear();
            this.calc_qthlocs();
            this.calc_perband();
        }

    
        /// <summary>
        /// Runs only when the from-date is earlier than the to-date. Equal or reversed dates leave
        /// slot 1 and `newdata` untouched.
        /// </summary>
        private void calc_timespan() 
        {
            if (info.fromdate < info.todate) 
            {
                Thread.Sleep(1000);
                // Widens the chosen dates to whole days: the from-day starts at 00:00:00 and the
                // to-day ends at 23:59:59.
                DateTime from = new DateTime(info.fromdate.Year, info.fromdate.Month, info.fromdate.Day, 0, 0, 0);
                DateTime to = new DateTime(info.todate.Year, info.todate.Month, info.todate.Day, 23, 59, 59);
                this.calculate(from, to, "SPAN");
                info.newdata = true;
            }
        }

        /// <summary>
        /// Slot 2 covers the current month from the 1st at midnight up to now. For both calls it
        /// stores spot and distinct-partner counts, and only the maximum distance as transmitter.
        /// </summary>
        private void calc_actmonth() 
        {
            DateTime n = DateTime.UtcNow;
            DateTime from = new DateTime(n.Year, n.Month, 1, 0, 0, 0);
            DateTime to = n;

            info.myRXspots[2] = this.get_anzahl(info.callsign, from, to, "reporter", "*");
            info.urRXspots[2] = this.get_anzahl(info.friendcallsign, from, to, "reporter", "*");
            info.myTXspots[2] = this.get_anzahl(info.callsign, from, to, "callsign", "*");
            info.urTXspots[2] = this.get_anzahl(info.friendcallsign, from, to, "callsign", "*");
            
            info.myRXcallsNum[2] = this.get_anzahl(info.callsign, from, to, "reporter","DISTINCT callsign");
            info.urRXcallsNum[2] = this.get_anzahl(info.friendcallsign, from, to, "reporter","DISTINCT callsign");
            info.myTXcallsNum[2] = this.get_anzahl(info.callsign, from, to, "callsign","DISTINCT reporter");
            info.urTXcallsNum[2] = this.get_anzahl(info.friendcallsign, from, to, "callsign","DISTINCT reporter");
            info.myTXmaxdist[2] = this.get_maxdist(from, to, info.callsign, "callsign");
            info.urTXmaxdist[2] = this.get_maxdist(from, to, info.friendcallsign,"callsign");

            info.spotsactmonth_ready = true;
        }

        private void calc_lastyear() 
        {
            DateTime n = DateTime.UtcNow;
            // The start is the same moment one year earlier (28 February for 29 February), so the
            // window is the last twelve months up to now.
            DateTime from = n.AddYears(-1);
            DateTime to = n;
            // Slot 3 gets the same fields as every `calc_myspots` slot, for the user's call only.
            this.calc_myspots(3, from, to);
            info.spotlast12month_ready = true;
        }

        /// <summary>
        /// Walks every year from 2008 through the current year. `hist_waitinfo` shows the year
        /// being counted.
        /// </summary>
        private void calc_peryear() 
        {
            for (int value = 2008; value <= DateTime.UtcNow.Year; value++) 
            {
                info.hist_waitinfo = value.ToString();
                DateTime from = new DateTime(value, 1, 1, 0, 0, 0);
                // The end bound is the next January 1st at 00:00. Since the query bound is
                // exclusive, it stays within the year up to 10-second rounding.
                DateTime to = new DateTime(value + 1, 1, 1, 0, 0, 0);
                this.calc_myspots(value, from, to);
            }
            info.spotperyear_ready = true;
        }

        /// <summary>
        /// Fills one slot for the user's call with RX/TX spot counts, distinct partners and maximum
        /// TX distance. The band and `alltimes` arguments pass through to the queries.
        /// </summary>
        private void calc_myspots(int idx, DateTime from, DateTime to, string band = "", bool alltimes = false) 
        {
            // A year is turned into a slot. For example, 2010 gives 2010 - 2008 + 30 = slot 32, so
            // year slots begin at 30 and stay clear of band slots 10 and up.
            if (idx > 2000) 
            {
                idx = idx - 2008 + 30;
            }
            info.myRXspots[idx] = this.get_anzahl(info.callsign, from, to, "reporter", "*", band, alltimes);
            info.myTXspots[idx] = this.get_anzahl(info.callsign, from, to, "callsign", "*", band, alltimes);
            info.myRXcallsNum[idx] = this.get_anzahl(info.callsign, from, to, "reporter", "DISTINCT callsign", band, alltimes);
            info.myTXcallsNum[idx] = this.get_anzahl(info.callsign, from, to, "callsign", "DISTINCT reporter", band, alltimes);
            info.myTXmaxdist[idx] = this.get_maxdist(from, to, info.callsign, "callsign", band, alltimes);
        }

        /// <summary>
        /// The date range runs from 2008 to the start of next year. It only applies to slot 10,
        /// because the per-band calls set `alltimes` and drop the time condition.
        /// </summary>
        private void calc_perband() 
        {
            DateTime from = new DateTime(2008, 1, 1, 0, 0, 0);
            DateTime to = new DateTime(DateTime.UtcNow.Year + 1, 1, 1, 0, 0, 0);

            // All time
            string value = "ALL";
            info.hist_waitinfo = value;
            // The text "ALL" is passed as the band, so `makeSpotFreq("ALL")` decides the frequency
            // filter instead of `info.spotband`.
            this.calc_myspots(10, from, to, value);

            for (int i = 0; i < info.bands.Length; i++) 
            {
                info.hist_waitinfo = info.bands[i];
                // Band i goes to slot 11 + i, in the order of `info.bands`.
                this.calc_myspots(10 + i + 1, from, to, info.bands[i], true);
            }
            info.spotsbands_ready = true;
        }


        /// <summary>
        /// Lists the distinct receiver locators that heard the user's call on the selected band,
        /// with no time limit.
        /// </summary>
        private void calc_qthlocs() 
        {
            // all with selected band
            string qrg = info.makeSpotFreq(info.spotband.Trim());
            DataTable RXqth = SpotStore.ReadDataTable("select distinct rptr_qthloc from SPOTS where callsign=\"" + sqlvalue(info.callsign) + "\" " + qrg);

            if (RXqth != null) 
            {
                // Locators shorter than six characters are padded with 'M'. For example, "AB12"
                // becomes "AB12MM". `qthlist` changes only when the query returns a table.
                info.qthlist = (from r in RXqth.AsEnumerable() select r[0].ToString().PadRight(6,'M')).ToList();
                info.spotsqthloc_ready = true;
            }
        }

        /// <summary>
        /// Runs every query for one window, for both calls and both directions. Results go to slot
        /// 0 (mode "UNTILNOW") or otherwise slot 1. All values are stored only after every query
        /// has run.
        /// </summary>
        private void calculate(DateTime from, DateTime to, string mode) 
        {
            
            int myRXnum = this.get_anzahl(info.callsign, from, to, "reporter", "*");
            int urRXnum = this.get_anzahl(info.friendcallsign, from, to, "reporter", "*");
            int myTXnum = this.get_anzahl(info.callsign, from, to, "callsign", "*");
            int urTXnum = this.get_anzahl(info.friendcallsign, from, to, "callsign", "*");
            int myRXnum_calls = this.get_anzahl(info.callsign, from, to, "reporter", "DISTINCT callsign");
            int urRXnum_calls = this.get_anzahl(info.friendcallsign, from, to, "reporter", "DISTINCT callsign");
            int myTXnum_calls = this.get_anzahl(info.callsign, from, to, "callsign", "DISTINCT reporter");
            int urTXnum_calls = this.get_anzahl(info.friendcallsign, from, to, "callsign", "DISTINCT reporter");

            int myRXdist = this.get_maxdist(from, to, info.callsign, "reporter");
            int myTXdist = this.get_maxdist(from, to, info.callsign, "callsign");
            int urRXdist= this.get_maxdist(from, to, info.friendcallsign, "reporter");
            int urTXdist = this.get_maxdist(from, to, info.friendcallsign, "callsign");

            // Each entry is the partner call padded to 12 characters, followed by a date text. The
            // diff filter below depends on that format.
            List<string> to_myrxcalls = this.get_calls(from, to, info.callsign, "reporter"); // my received calls
            List<string> to_mytxcalls = this.get_calls(from, to, info.callsign, "callsign"); // my transmitted calls
            List<string> to_urrxcalls = this.get_calls(from, to, info.friendcallsign, "reporter"); // friend's received calls
            List<string> to_urtxcalls = this.get_calls(from, to, info.friendcallsign, "callsign"); // friend's transmitted calls

            
            // In diff mode each list is cut to the call before the first space. Each side then
            // keeps only calls the other side lacks. For example, mine {A, B} and friend's {B, C}
            // become [A] and [C]. `Except` also drops duplicates.
            if (info.diffonly) 
            {
                // left only list without full calls, Zones!
                List<string> l_to_myrxcalls = new List<string>();
                List<string> l_to_mytxcalls = new List<string>();
                List<string> l_to_urrxcalls = new List<string>();
                List<string> l_to_urtxcalls = new List<string>();

                foreach (string c in to_myrxcalls) 
                {
                    l_to_myrxcalls.Add(c.Substring(0, c.IndexOf(" ")));
                }

                foreach (string c in to_mytxcalls) 
                {
                    l_to_mytxcalls.Add(c.Substring(0, c.IndexOf(" ")));
                }

                foreach (string c in to_urrxcalls) 
                {
                    l_to_urrxcalls.Add(c.Substring(0, c.IndexOf(" ")));
                }

                foreach (string c in to_urtxcalls) 
                {
                    l_to_urtxcalls.Add(c.Substring(0, c.IndexOf(" ")));
                }

                to_myrxcalls = l_to_myrxcalls.Except(l_to_urrxcalls).ToList();
                to_urrxcalls = l_to_urrxcalls.Except(l_to_myrxcalls).ToList();

                to_mytxcalls = l_to_mytxcalls.Except(l_to_urtxcalls).ToList();
                to_urtxcalls = l_to_urtxcalls.Except(l_to_mytxcalls).ToList();

            }

            // In receiver role these are the heard stations' locators; in transmitter role they
            // are the receivers' locators.
            List<string> to_myrxqthlocs = this.get_qthlocs(from, to, info.callsign, "reporter"); // my received qth
            List<string> to_mytxqthlocs = this.get_qthlocs(from, to, info.callsign, "callsign"); // my transmitted qth
            List<string> to_urrxqthlocs = this.get_qthlocs(from, to, info.friendcallsign, "reporter"); // friend's received qth
            List<string> to_urtxqthlocs = this.get_qthlocs(from, to, info.friendcallsign, "callsign"); // friend's transmitted qth
            
            // Any mode other than "UNTILNOW" writes slot 1.
            int slot = 0;
            if (mode == "UNTILNOW")
            {
                slot = 0;
            } else 
            {
                slot = 1;
            }
            info.myRXspots[slot] = myRXnum;
            info.urRXspots[slot] = urRXnum;
            info.myTXspots[slot] = myTXnum;
            info.urTXspots[slot] = urTXnum;
            info.myRXcallsNum[slot] = myRXnum_calls;
            info.urRXcallsNum[slot] = urRXnum_calls;
            info.myTXcallsNum[slot] = myTXnum_calls;
            info.urTXcallsNum[slot] = urTXnum_calls;
            info.myRXmaxdist[slot] = myRXdist;
            info.myTXmaxdist[slot] = myTXdist;
            info.urRXmaxdist[slot] = urRXdist;
            info.urTXmaxdist[slot] = urTXdist;

            // A null list, from a failed query or a stop, keeps the previous contents of the slot
            // instead of clearing it.
            if (to_myrxcalls != null)
                info.myRXcalls[slot] = to_myrxcalls;
            if (to_mytxcalls != null)
                info.myTXcalls[slot] = to_mytxcalls;
            if (to_urrxcalls != null)
                info.urRXcalls[slot] = to_urrxcalls;
            if (to_urtxcalls != null)
                info.urTXcalls[slot] = to_urtxcalls;

            if (to_myrxqthlocs != null)
                info.myRXqthlocs[slot] = to_myrxqthlocs;
            if (to_mytxqthlocs != null)
                info.myTXqthlocs[slot] = to_mytxqthlocs;
            if (to_urrxqthlocs != null)
                info.urRXqthlocs[slot] = to_urrxqthlocs;
            if (to_urtxqthlocs != null)
                info.urTXqthlocs[slot] = to_urtxqthlocs;

            // Both calls are queried together so `get_spots` can merge the user's and the friend's
            // spots into shared lines.
            info.setRXlist(slot, this.get_spots(from, to, info.callsign, info.friendcallsign, "reporter"));
            info.setTXlist(slot, this.get_spots(from, to, info.callsign, info.friendcallsign, "callsign"));
            
            
        }


        /// <summary>
        /// Counts rows matching one call in the given column (`searchcallmode`). `searchcriteria`
        /// is "*" for all spots or "DISTINCT x" for distinct partners. It returns 0 on stop, a
        /// missing table, a non-numeric result or any exception.
        /// </summary>
        private int get_anzahl(string call, DateTime from, DateTime to, string searchcallmode, string searchcriteria, string band = "", bool alltimes = false)
        {
            if (!info.RunThread) return 0;
            try 
            {
                call = sqlvalue(call);
                
                string qrg = info.makeSpotFreq(info.spotband.Trim());
                // A non-empty band overrides the globally selected `info.spotband`.
                if(band.Length > 0) 
                {
                    qrg = info.makeSpotFreq(band.Trim());
                }

                // DateTime ticks are 100 ns, so dividing by 10^8 gives 10-second units. Truncation
                // puts every time within the same 10 seconds onto one value. Both bounds are
                // exclusive.
                long df = from.Ticks / 100000000; 
                long dt = to.Ticks / 100000000;

                string q = "select count(" + searchcriteria + ") FROM SPOTS where " + searchcallmode + "=\"" + call + "\" AND datetime > \"" + df + "\" AND datetime < \"" + dt + "\" " + qrg;
                // With `alltimes` the query keeps only the call and band filters, so `from` and
                // `to` are ignored.
                if(alltimes) 
                {
                    q = "select count(" + searchcriteria + ") FROM SPOTS where " + searchcallmode + "=\"" + call + "\" " + qrg;
                }
                
                DataTable dt_tmp = SpotStore.ReadDataTable(q);

                if (dt_tmp != null) 
                {
                    // A COUNT query returns one row. The try below turns any unparsable text into
                    // 0.
                    string num = dt_tmp.Rows[0][0].ToString();
                    int value = 0;
                    try 
                    {
                        value = Convert.ToInt32(num);
                    } catch 
                    {
                        value = 0;
                    }
                    return value;
                }
            } catch (Exception ex) 
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Same shape as `get_anzahl`, but it returns the largest distance for the call in that
        /// role.
        /// </summary>
        private int get_maxdist(DateTime from, DateTime to, string call, string searchcallmode, string band = "", bool alltimes = false) 
        {
            if (!info.RunThread) return 0;
            try {
                call = sqlvalue(call);
                string qrg = info.makeSpotFreq(info.spotband.Trim());
                if(band.Length > 0) 
                {
                    qrg = info.makeSpotFreq(band.Trim());
                }

                long df = from.Ticks / 100000000; 
                long dt = to.Ticks / 100000000;

                string q = "select MAX(distance) FROM SPOTS where " + searchcallmode +"=\"" + call + "\" AND datetime > \"" + df + "\" AND datetime < \"" + dt + "\" " + qrg;
                if(alltimes) 
                {
                    q = "select MAX(distance) FROM SPOTS where " + searchcallmode + "=\"" + call + "\"  " + qrg;
                }
                DataTable dt_tmp = SpotStore.ReadDataTable(q);
                if (dt_tmp != null)
                {
                    // With no matching spots, MAX yields NULL. That prints as an empty string,
                    // which fails to convert and falls back to 0.
                    string num = dt_tmp.Rows[0][0].ToString();
                    int value = 0;
                    try 
                    {
                        value = Convert.ToInt32(num);
                    } catch 
                    {
                        value = 0;
                    }
                    return value;
                }
            } catch (Exception ex) 
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Returns one line per distinct partner of the call, at most `limit` lines, or null on
        /// stop or failure. The band always comes from `info.spotband`.
        /// </summary>
        private List<string> get_calls(DateTime from, DateTime to, string call, string searchcallmode)
        {
            if (!info.RunThread) return null;
            try {
                call = sqlvalue(call);
                string qrg = info.makeSpotFreq(info.spotband.Trim());

                long df = from.Ticks / 100000000; 
                long dt = to.Ticks / 100000000;

                // Selects the opposite column: when the call is the transmitter, partners are
                // reporters, and the reverse.
                string searchcall = "callsign";
                if (searchcallmode == "callsign") 
                {
                    searchcall = "reporter";
                }
               
                DataTable dt_tmp = SpotStore.ReadDataTable("select " + searchcall + ", datetime FROM SPOTS where " + searchcallmode + "=\"" + call + "\" AND datetime > \"" + df + "\" AND datetime < \"" + dt + "\" " + qrg + " group by " + searchcall + " LIMIT " + this.limit.ToString());
                if (dt_tmp != null) 
                {
                    // Drops the first five characters of the text returned by `info.datum` for the
                    // row's datetime.
                    return (from r in dt_tmp.AsEnumerable() select r[0].ToString().PadRight(12) + info.datum(r[1].ToString()).Substring(5)).ToList();
                }
            } catch (Exception ex) 
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// Returns the distinct locators of the call's partners within the window, at most `limit`,
        /// or null on stop or failure.
        /// </summary>
        private List<string> get_qthlocs(DateTime from, DateTime to, string call, string searchcallmode) 
        {
            if (!info.RunThread) return null;
            try 
            {
                call = sqlvalue(call);
                string qrg = info.makeSpotFreq(info.spotband.Trim());

                long df = from.Ticks / 100000000; 
                long dt = to.Ticks / 100000000;

                // Reporter role selects the transmitter's locator (`qthloc`); transmitter role
                // selects the receiver's (`rptr_qthloc`).
                string searchcall = "qthloc";
                if (searchcallmode == "callsign") 
                {
                    searchcall = "rptr_qthloc";
                }


                DataTable dt_tmp = SpotStore.ReadDataTable("select " + searchcall + " FROM SPOTS where " + searchcallmode + "=\"" + call + "\" AND datetime > \"" + df + "\" AND datetime < \"" + dt + "\" " + qrg + " group by " + searchcall + " LIMIT " + this.limit.ToString());

                if (dt_tmp != null) 
                {
                    return (from r in dt_tmp.AsEnumerable()select r[0].ToString()).ToList();
                }
            } catch (Exception ex) 
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// Merges the spots of both calls into display lines, left for `mycall` and right for
        /// `urcall`. Returns null on stop or when there are no rows.
        /// </summary>
        private List<string> get_spots(DateTime from, DateTime to, string mycall, string urcall, string searchcallmode) 
        {
            if (!info.RunThread) return null;

            string q_mycall = sqlvalue(mycall);
            string q_urcall = sqlvalue(urcall);
            string qrg = info.makeSpotFreq(info.spotband.Trim());
            long df = from.Ticks / 100000000;
            long dt = to.Ticks / 100000000;
            string q = "";
            if (searchcallmode == "reporter") 
            {
                // The sort puts rows with the same time and partner next to each other, with
                // `mycall`'s and `urcall`'s rows adjacent, so pairs can be found in one pass.
                q = "select datetime, callsign, snr, qrg, distance, reporter from SPOTS "
                    + " where (reporter=\"" + q_mycall + "\" OR reporter =\"" + q_urcall + "\") AND datetime > \"" + df 
                    + "\" AND datetime < \"" + dt + "\" " + qrg + " ORDER BY datetime DESC, callsign ASC, reporter ASC LIMIT "
                    + this.limit.ToString();
            } else 
            {
                q = "select datetime, reporter, snr, qrg, distance, callsign from SPOTS "
                    + " where (callsign=\"" + q_mycall + "\" OR callsign =\"" + q_urcall + "\") AND datetime > \"" + df 
                    + "\" AND datetime < \"" + dt + "\" " + qrg + " ORDER BY datetime DESC, reporter ASC, callsign ASC LIMIT "
                    + this.limit.ToString();
            }
            DataTable dt_tmp = SpotStore.ReadDataTable(q);
            if (dt_tmp == null || dt_tmp.Rows.Count == 0) return null;
            DataRowCollection rows = dt_tmp.Rows;
            List<string> list = new List<string>(500);
            long d = 0;
            string d_reporter = "";
            string d_callsign = "";

            string leftLine = "";
            string rightLine = "";
            string full = "";
            // An SNR of -99 marks an empty side when `makeFullLine` compares the two sides.
            int snrl = -99;
            int snrr = -99;
           
            foreach (DataRow row in rows) 
            {
                long spot_dt = Convert.ToInt64(row[0].ToString());
                string spot_cs = row[1].ToString();
                int spot_snr = Convert.ToInt32(row[2].ToString());
                double spot_qrg = Convert.ToDouble(row[3].ToString());
                string spot_dist = row[4].ToString();
                string spot_ms = row[5].ToString();

                
                // Rows whose time, partner and own call all match the previous key are skipped as
                // duplicates.
                if (spot_dt != d || spot_cs != d_reporter || spot_ms != d_callsign) 
                { // new side in list....
                    
                    // Same time and partner but a different own call means the other station's
                    // half of the same spot. It fills the empty side of the pending line.
                    if (spot_dt == d && spot_cs == d_reporter) 
                    { // nur die letzte Zeile fehlt noch für Unidirektional
                       
                        // In diff mode a spot seen by both calls is dropped entirely by clearing
                        // both sides, so nothing for it is flushed.
                        if (info.diffonly) 
                        {
                            leftLine = "";
                            rightLine = "";
                        } else 
                        { 
                            if (spot_ms == mycall) 
                            {
                                leftLine = this.makeline(spot_cs, spot_snr, spot_qrg, spot_dist);
                                snrl = spot_snr;
                            } else 
                            {
                                rightLine = this.makeline(spot_cs, spot_snr, spot_qrg, spot_dist);
                                snrr = spot_snr;
                            }
                        }
                        // Clearing the key makes the next row always take the new-line branch, so
                        // a finished pair is flushed before anything new starts.
                        d_reporter = "";
                        d_callsign = "";
                        d = spot_dt;
                    } else 
                    {
                        // A new key flushes the pending line first, then resets both sides and
                        // SNRs before this row starts the next line.
                        if (leftLine.Length > 0 || rightLine.Length > 0) 
                        {
                            full = this.makeFullLine(d, leftLine, rightLine,snrl,snrr);
                            list.Add(full);
                            leftLine = rightLine = "";
                            snrl = snrr = -99;
                        }

                        // The own-call column decides the side: equal to `mycall` goes left,
                        // anything else goes right.
                        if (spot_ms == mycall) 
                        {
                            leftLine = this.makeline(spot_cs, spot_snr, spot_qrg, spot_dist);
                            snrl = spot_snr;
                        } else 
                        {
                            rightLine = this.makeline(spot_cs, spot_snr, spot_qrg, spot_dist);
                            snrr = spot_snr;
                        }
                        

                        d_reporter = spot_cs;
                        d_callsign = spot_ms;
                        d = spot_dt;
                    }
                }
            }
            // the last pending pair has no following key to write it
            if (leftLine.Length > 0 || rightLine.Length > 0)
                list.Add(this.makeFullLine(d, leftLine, rightLine, snrl, snrr));

            return list;
        }

        private string makeline(string c, int snr, double qrg, string dist) 
        {
            // Builds a fixed-width column: call padded to 10, SNR right-aligned in 5, frequency
            // divided by one million with six decimals in 12 (for example, 14097100 gives
            // 14.097100), and distance in 9.
            return c.PadRight(10) + snr.ToString().PadLeft(5) + (qrg / 1000000).ToString("0.000000").PadLeft(12) + dist.PadLeft(9);
        }

        /// <summary>
        /// The first character shows which side had the higher SNR. The second is "1" when the time
        /// differs from the previous line built.
        /// </summary>
        private string makeFullLine(long d, string left, string right, int snrl, int snrr) 
        {
            // Equal SNRs give "E". A one-sided line usually gives "M" or "U", because the empty
            // side keeps -99.
            string dir = "E";
            if (snrl > snrr) dir = "M";
            if (snrl < snrr) dir = "U";
            // is it really a new? or a new line with an old spot?
            string isnew = "0";
            // Because `lastd` is a field, the first line of the next list is compared with the
            // last line of the previous list.
            if (d != lastd) isnew = "1";
            lastd = d;
                
            // In diff mode the direction marks which side has text, with the right side checked
            // last.
            if (info.diffonly) 
            {
                // left, too?
                if (left.Length > 1) dir = "M";
                if (right.Length > 1) dir = "U";
            }
            // Layout: two flag characters, the date text padded to 20, the left column
            // right-aligned in 36, five spaces, then the right column.
            return dir + isnew + info.datum(d).PadRight(20) + left.PadLeft(36) + "     " + right;
        }

        // keeps a callsign from breaking out of its quoted SQL string
        private static string sqlvalue(string s) 
        {
            if (s == null) return s;
            return s.Replace("\\", "").Replace("\"", "");
        }
    }
}
