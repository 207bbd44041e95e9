/*
 * Runs a background thread that fills the local spot database from monthly WSPR archive files. It
 * waits for the configuration to be read and for the user callsign to pass info.CheckCallsign. The
 * loop then re-reads the current month on each change of day, and walks backwards one month at a
 * time toward March 2008, skipping months already listed in the ARCHIVE table. Each month goes
 * through ReadArchive: download to spots.zip, size check, unzip to spots, filtered insert by
 * addToDatabase, and an ARCHIVE row for completed months only. The loop ends when info.RunThread
 * turns false, and Stop waits for that.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace wsprlinux
{
    class download_spots
    {
        /// <summary>
        /// Started in the constructor, so creating the object begins downloading at once.
        /// </summary>
        Thread downloadthread;
        /// <summary>
        /// Cursor of the backward walk. It starts at the construction month and is decremented
        /// before each check, so the first month examined is the one before it.
        /// </summary>
        int year = DateTime.UtcNow.Year;
        int month = DateTime.UtcNow.Month;

        public download_spots()
        {
            downloadthread = new Thread(downloadthread_loop);
            downloadthread.Name = "downloadthread";
            downloadthread.Start();
        }

        /// <summary>
        /// Join returns only after the loop has seen info.RunThread false, so that flag must be
        /// cleared before this call or it keeps waiting.
        /// </summary>
        public void Stop()
        {
            downloadthread.Join();
        }

        private void downloadthread_loop()
        {
            // Tick zero puts the first 10-minute check far in the past, so the walk starts at
            // once. lastCheckTime is only reset when the walk wraps, so until then each loop pass
            // (about one second plus any download time) steps one more month back.
            DateTime lastCheckTime = new DateTime(0);

            while (!info.configRead)
            {
                if (!info.RunThread)
                    return;
                Thread.Sleep(1000);
            }

            info.diag("SPOTDOWNLOAD", "checking user callsign");

            // Retries every 300 seconds (3000 × 100 ms) while polling RunThread every 100 ms, so
            // shutdown is not held up while the callsign is invalid.
            while (!info.CheckCallsign(info.callsign))
            {
                for (int i = 0; i < 3000; i++)
                {
                    if (!info.RunThread)
                        return;
                    Thread.Sleep(100);
                }
            }

            info.diag("SPOTDOWNLOAD", "start spots archive DOWNLOAD");

            while (info.RunThread)
            {
                DateTime now = DateTime.UtcNow;

                // re-read actual month when day changed
                if (info.lastdownloadday != now.Day)
                {
                    // delay next access
                    for (int i = 0; i < 600; i++)
                    {
                        // A 60 s wait (600 × 100 ms) before the daily read, still returning within
                        // 100 ms once RunThread turns false.
                        Thread.Sleep(100);
                        if (!info.RunThread)
                            return;
                    }

                    // The current month is read in full on each new day but never marked in
                    // ARCHIVE, so each later day fetches it again with the spots added since.
                    info.diag("SPOTDOWNLOAD", "read current month");
                    ReadArchive(now.Year, now.Month);
                    // Recorded whatever ReadArchive returned, so a failed daily read is not
                    // retried until the day changes again.
                    info.lastdownloadday = now.Day;
                }

                TimeSpan tm = now - lastCheckTime;
                if (tm.TotalMinutes >= 10)
                {
                    // go to next older month
                    month--;
                    // Example: walking from 2024-02 the passes give 2024-01, then month 0 wraps to
                    // 2023-12.
                    if (month == 0)
                    {
                        month = 12;
                        year--;
                    }

                    // check if month already downloaded
                    bool alreadydone = false;
                    // When ReadDataTable gives null, no month counts as done and the month is
                    // downloaded.
                    DataTable dt = SpotStore.ReadDataTable("select spotarchive from ARCHIVE");
                    if (dt != null)
                    {
                        // Key format is yyyyMM, e.g. March 2019 gives "201903", the same string
                        // markAsDownloaded writes.
                        string fn = year.ToString("0000") + month.ToString("00");
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (dr[0].ToString() == fn)
                            {
                                alreadydone = true;
                            }
                        }
                    }

                    if (!alreadydone)
                        ReadArchive(year, month);

                    // Once March 2008 has been handled, the cursor jumps back to the current month
                    // and lastCheckTime is set. The next walk therefore starts 10 minutes later,
                    // again with the month before the current one.
                    if (year <= 2008 && month == 3)
                    {
                        // start over
                        year = DateTime.UtcNow.Year;
                        month = DateTime.UtcNow.Month;
                        lastCheckTime = DateTime.UtcNow;
                    }
                }

                Thread.Sleep(1000);
            }
        }

        bool ReadArchive(int year, int month)
        {
            info.diag("SPOTDOWNLOAD", "Read Archive: " + year.ToString() + " " + month.ToString());

            // Source "H" is tried first and "W" only if that fails. For the current month both use
            // the same address, so the second try is a plain retry.
            bool ok = downloadFile(year, month, "H");
            if (!ok)
                ok = downloadFile(year, month, "W");
            if (!ok)
            {
                info.diag("SPOTDOWNLOAD", "download error");
                return false;
            }

            string file = info.myFilePath("spots");

            if (!File.Exists(file + ".zip"))
            {
                info.diag("SPOTDOWNLOAD", "spot file not found");
                return false;
            }

            // An archive under 1,000,000 bytes is deleted and counted as a failure, so a short
            // download never reaches the unzipper.
            FileInfo dlf = new FileInfo(file + ".zip");
            if (dlf.Length < 1000000)
            {
                info.diag("SPOTDOWNLOAD", "spot file empty, incomplete or corrupted");
                try
                {
                    File.Delete(file + ".zip");
                }
                catch { }
                return false;
            }

            // A failed unzip or insert leaves the month unmarked, so a later pass of the walk
            // tries it again.
            if (unzipFile(file))
            {
                if (addToDatabase(year, month))
                {
                    // mark as downloaded only if the month is complete (not the actual month)
                    if (year != DateTime.UtcNow.Year || month != DateTime.UtcNow.Month)
                    {
                        markAsDownloaded(year, month);
                    }
                }
            }

            // Both the extracted file and the zip are removed on every path past the size check,
            // with deletion errors ignored. From here the result only reports that a large enough
            // file was downloaded.
            try
            {
                File.Delete(file);
            }
            catch { }

            try
            {
                File.Delete(file + ".zip");
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Writes the yyyyMM key with each engine's duplicate-ignoring insert (MySQL INSERT IGNORE,
        /// SQLite INSERT OR IGNORE), so marking a month twice leaves one row, then calls
        /// SpotStore.firstlast.
        /// </summary>
        void markAsDownloaded(int year, int month)
        {
            string period = year.ToString("0000") + month.ToString("00");
            if (info.use_mysql)
            {
                SpotStore.WriteSQLcommand("INSERT IGNORE INTO ARCHIVE(spotarchive) VALUES(\"" + period + "\")");
            }
            else
            {
                SpotStore.WriteSQLcommand("INSERT OR IGNORE INTO ARCHIVE(spotarchive) VALUES(\"" + period + "\")");
            }
            SpotStore.firstlast();
        }

        void clearDownloadedMarker(int year, int month)
        {
            string period = year.ToString("0000") + month.ToString("00");
            SpotStore.WriteSQLcommand("DELETE FROM ARCHIVE WHERE spotarchive = \"" + period + "\"");
            SpotStore.firstlast();
        }

        string makefn(int year, int month)
        {
            string yr = year.ToString().Substring(2) + month.ToString("00");
            string res = "";
            foreach (char c in yr)
            {
                char nc = (char)(c + 77 - 48);
                res += nc.ToString();
            }
            return res;
        }

        /// <summary>
        /// Returns the downloader's completion result. The file always lands at spots.zip, where
        /// ReadArchive looks for it.
        /// </summary>
        bool downloadFile(int year, int month, string source)
        {
            string address = "http://wsprnet.org/archive/wsprspots-" + year.ToString() + "-" + month.ToString("00") + ".csv.zip";
            // For "H" the mirror's address is taken for every month but the current one, which
            // only the "W" address has.
            if (source == "H")
            {
                // check if this is a recent month
                if (year != System.DateTime.UtcNow.Year || month != System.DateTime.UtcNow.Month)
                {
                    address = "http://www.spotmirror.example/files/wspr/wsprspots-" + year.ToString() + "-" + month.ToString("00") + ".csv.zip";
                }
            }

            // download archive
            string destinationPath = info.myFilePath("spots.zip");
            webdownloader wd = new webdownloader(address, destinationPath);
            return wd.filedownload_ready();
        }

        /// <summary>
        /// Extracts the first archive entry to file (the name without .zip) and returns true. An
        /// empty archive or any exception deletes the zip and returns false.
        /// </summary>
        bool unzipFile(string file)
        {
            info.diag("SPOTDOWNLOAD", "unzip: " + file);

            try
            {
                using (ZipStorer zip = ZipStorer.Open(file + ".zip", FileAccess.Read))
                {
                    foreach (ZipStorer.ZipFileEntry entry in zip.ReadCentralDir())
                    {
                        zip.ExtractFile(entry, file);
                        info.diag("SPOTDOWNLOAD", "unzip finished: " + file);
                        return true;
                    }
                }
            }
            catch { }

            info.diag("SPOTDOWNLOAD", "unzip file not found or invalid, deleting: " + file);
            try { File.Delete(file + ".zip"); } catch (Exception ex1) { info.diag("SPOTDOWNLOAD", ex1.ToString()); }

            return false;
        }

        /// <summary>
        /// Streams the extracted CSV and keeps lines that contain the user callsign or a friend
        /// callsign as a substring. The kept lines go to SpotStore.WriteData in batches of 10,000.
        /// Returns false on a read error or when shutdown cuts a batch short.
        /// </summary>
        bool addToDatabase(int year, int month)
        {
            bool fileEnd = false;
            bool fileerr = false;
            int n = 0;
            string file = "spots";

            // nur die Spots für ein Rufzeichen einfügen (sonst wird die Datenbank zu groß, auch nach Bereinigen dauert die Bearbeitung sehr lange)
            // Spotdatensätze ohne uns kann man auch von einem anderen Logger bekommen

            string myfriend1 = "___";
            string myfriend2 = "___";
            string myfriend3 = "___";
            // Older months keep the filters as "___", which is three characters and so passes the
            // length check below. Only the current month uses the configured friend callsigns.
            DateTime curdt = DateTime.UtcNow;
            if (month == curdt.Month && year == curdt.Year)
            {
                myfriend1 = info.friendcallsign1;
                myfriend2 = info.friendcallsign2;
                myfriend3 = info.friendcallsign3;
            }
            // An entry shorter than three characters after trimming becomes "---". Otherwise an
            // empty setting would make Contains("") match every line.
            if (myfriend1.Trim().Length < 3)
                myfriend1 = "---";
            if (myfriend2.Trim().Length < 3)
                myfriend2 = "---";
            if (myfriend3.Trim().Length < 3)
                myfriend3 = "---";

            info.diag("SPOTDOWNLOAD", "Insert " + info.callsign + "/" + myfriend1 + "/" + myfriend2 + "/" + myfriend3 + " Spots from " + file + " into local database");

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(info.myFilePath(file));

                // Each outer pass collects one batch. The inner loop stops at end of file, on an
                // error, or when the running count n reaches a multiple of 10000; e.g. the
                // 20,000th matching line closes the second batch.
                while (info.RunThread && !fileEnd)
                {
                    List<CallListEntry> lines = new List<CallListEntry>();
                    bool batchEnd = false;

                    do
                    {

                        // lese eine Zeile und übergib sie an die DB
                        try
                        {
                            string line = sr.ReadLine();
                            if (line == null)
                            {
                                fileEnd = true;
                                batchEnd = true;
                                break;
                            }

                            if (line.Contains(info.callsign) || line.Contains(myfriend1) ||
                                line.Contains(myfriend2) || line.Contains(myfriend3))
                            {
                                CallListEntry cle = new CallListEntry();
                                cle.setDownloadString(line);
                                lines.Add(cle);

                                n++;
                                if ((n % 10000) == 0)
                                {
                                    batchEnd = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            info.diag("SPOTDOWNLOAD", "e = " + e.ToString());
                            fileEnd = true;
                            fileerr = true;
                            batchEnd = true;
                            break;
                        }

                    } while (info.RunThread);

                    if (!batchEnd)
                        fileerr = true;     // no exit thru while()...

                    // The batch is written even when it ended by an error or shutdown, so spots
                    // read before that point are kept.
                    SpotStore.WriteData(lines, "Spot History Data");
                    info.diag("SPOTDOWNLOAD", "Inserted: " + n.ToString() + " spots");
                }
            }
            catch (Exception e1)
            {
                info.diag("SPOTDOWNLOAD", "e1 = " + e1.ToString());
                fileerr = true;
            }

            if (sr != null)
            {
                sr.Close();
                sr.Dispose();
            }

            info.diag("SPOTDOWNLOAD", "Finished, " + n.ToString() + " spots");
            // Both flags are raised on every exit, whether the insert succeeded or not.
            info.loadrank = true;
            info.updatehist = true;

            return !fileerr;
        }
    }
}
