/*
 * Stores WSPR spots either in a local SQLite file or, when info.use_mysql is set, on a MySQL
 * server: each public SpotStore method hands the call to the matching MySqlSpotStore method in
 * that case. SQLite work runs under one lock, and each public operation opens a fresh connection,
 * runs its statements and closes it again. Batches of spots are written in transactions of at most
 * 5000 rows. PttControl keys the transmitter either through the RTS/DTR lines of a serial port or
 * by starting an external script. QrzLookup runs a background thread that picks up a callsign set
 * by showCall, downloads that callsign's web page and picture, and caches the picture as a JPEG
 * for getPic.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Data;
using System.Net;
using System.IO.Ports;
using System.Collections.Generic;

using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using System.Data.SQLite;

namespace wsprlinux
{
    public static class SpotStore
    {
        /// <summary>
        /// The file name is resolved through info.myFilePath. open creates the file with its schema
        /// the first time it is missing.
        /// </summary>
        private static string dbfile = "wspr36.dt";
        /// <summary>
        /// Only the connection and transaction pair that matches info.ostype is ever used. These
        /// fields are shared static state, so every public operation touches them only while
        /// holding sqliteLock.
        /// </summary>
        private static SqliteConnection connection = null;
        private static SQLiteConnection Wconnection = null;
        private static SQLiteTransaction Wtranscation = null;
        private static SqliteTransaction transcation = null;
        /// <summary>
        /// Serializes all SQLite work, because every public method reuses the same static
        /// connection and transaction fields.
        /// </summary>
        static private readonly object sqliteLock = new object();
        /// <summary>
        /// When true, Begin/End messages are written to the diagnostics log under the "MYSQL" tag,
        /// which the SQLite path uses as well.
        /// </summary>
        static bool mysqldebugmsg = false;

        /// <summary>
        /// Builds the schema only when the file is missing, so an existing file is never altered.
        /// The composite primary key on SPOTS is what lets INSERT OR IGNORE drop a spot that was
        /// already stored. write logs and swallows its own errors, so a failing CREATE statement
        /// does not stop the ones after it.
        /// </summary>
        static void createDatabase()
        {
            string path = info.myFilePath(dbfile);
            if (!File.Exists(path))
            {
                // Create an empty database file
                SQLiteConnection.CreateFile(path);
                // open calls createDatabase again, but the file now exists, so that inner call
                // returns at once. The connection opened here is the one the schema statements run
                // on.
                open();
                // Create the SPOTS table
                write("CREATE TABLE SPOTS ( " +
                    "datetime INTEGER NOT NULL, " +
                    "callsign TEXT NOT NULL, " +
                    "qrg INTEGER NOT NULL, " +
                    "snr INTEGER, " +
                    "qthloc TEXT, " +
                    "dBm INTEGER, " +
                    "reporter TEXT NOT NULL, " +
                    "rptr_qthloc TEXT, " +
                    "distance INTEGER, " +
                    "band INTEGER, " +
                    "PRIMARY KEY(datetime,callsign,qrg,reporter))");
                write("CREATE INDEX time_index ON SPOTS (datetime)");
                write("CREATE INDEX call_index ON SPOTS (callsign)");
                write("CREATE INDEX reporter_index ON SPOTS (reporter)");
                write("CREATE INDEX reporter_index ON SPOTS (band)");
                // Create the ARCHIVE table
                write("CREATE TABLE ARCHIVE ( " +
                    "spotarchive TEXT NOT NULL, " +
                    "PRIMARY KEY(spotarchive))");
                // Closes the connection used for the schema. The calling open then assigns and
                // opens a new connection of its own.
                close();
            }
        }


        /// <summary>
        /// Callers must pair this with close, and for writes with BeginTransaction/Commit in
        /// between. An exception from Open is not caught here; it reaches the caller's catch, which
        /// calls close.
        /// </summary>
        static private void open()
        {
            // Makes sure the database file and tables exist before any connection is opened, so
            // the first read or write on a fresh install succeeds.
            createDatabase(); // of not available

            string dbFileName = info.myFilePath(dbfile);
            // Both providers receive the same connection string. New=False means the file must
            // already exist, which is why createDatabase runs first.
            string connString = "Data Source=" + dbFileName + ";Version=3;New=False;Compress=True;";
            // An ostype of 0 selects the System.Data.SQLite types (the W-prefixed fields). Any
            // other value selects the Mono.Data.Sqlite types.
            if (info.ostype == 0)
            {
                Wconnection = new SQLiteConnection(connString);
                Wconnection.Open();
                if (Wconnection == null)
                {
                    info.diag("MYSQL", "open: SQL connection is null");
                }
            }
            else
            {
                connection = new SqliteConnection(connString);
                connection.Open();
                if (connection == null)
                {
                    info.diag("MYSQL", "open: SQL connection is null");
                }
            }
        }


        /// <summary>
        /// Closes and disposes the current provider's connection. The field keeps pointing at the
        /// disposed object until the next open replaces it. Errors are logged rather than thrown,
        /// so callers can safely call this from their catch blocks.
        /// </summary>
        static private void close()
        {
            try
            {
                if (info.ostype == 0)
                {
                    if (Wconnection != null)
                    {
                        Wconnection.Close();
                    }
                    if (Wconnection != null)
                    {
                        Wconnection.Dispose();
                    }
                }
                else
                {
                    if (connection != null)
                    {
                        connection.Close();
                    }
                    if (connection != null)
                    {
                        connection.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                info.diag("MYSQL", "SQlite close: " + e.ToString());
            }
        }


        /// <summary>
        /// Requires a connection opened by open first. It stores the transaction in a static field
        /// that Commit later reads.
        /// </summary>
        static private void BeginTransaction()
        {
            if (info.ostype == 0)
            {
                Wtranscation = Wconnection.BeginTransaction();
                if (Wtranscation == null)
                {
                    info.diag("MYSQL", "BeginTransaction: SQL transaction is null");
                }
            }
            else
            {
                transcation = connection.BeginTransaction();
                if (transcation == null)
                {
                    info.diag("MYSQL", "BeginTransaction: SQL transaction is null");
                }
            }
        }


        /// <summary>
        /// Commits and disposes the transaction started by BeginTransaction. There is no rollback
        /// path: write logs and swallows its own failures, so a batch commits every row that did
        /// succeed.
        /// </summary>
        static private void Commit()
        {
            if (info.ostype == 0)
            {
                if (Wtranscation == null)
                {
                    info.diag("MYSQL", "Commit: SQL transaction is null");
                }
                if (Wtranscation != null)
                {
                    Wtranscation.Commit();
                }
                if (Wtranscation != null)
                {
                    Wtranscation.Dispose();
                }
            }
            else
            {
                if (transcation == null)
                {
                    info.diag("MYSQL", "Commit: SQL transaction is null");
                }
                if (transcation != null)
                {
                    transcation.Commit();
                }
                if (transcation != null)
                {
                    transcation.Dispose();
                }
            }
        }

        // first / last entry from DB
        public static void firstlast()
        {
            if (info.use_mysql)
            {
                MySqlSpotStore.firstlast();
                return;
            }

            DataTable time1 = null;
            DataTable time2 = null;
            if (mysqldebugmsg)
                info.diag("MYSQL", "Begin firstlast");
            lock (sqliteLock)
            {
                try
                {
                    open();
                    time1 = read("select datetime from SPOTS ORDER BY datetime ASC LIMIT 1");
                    time2 = read("select datetime from SPOTS ORDER BY datetime DESC LIMIT 1");
                    close();
                }
                catch
                {
                    // open can throw (for example, if the file cannot be opened), so the
                    // connection is closed here as well.
                    close();
                }
                if (mysqldebugmsg)
                    info.diag("MYSQL", "End firstlast");
            }
            // read returns null on error. In that case, and also when SPOTS is empty so the row
            // loops never run, the previous first and last times are left unchanged.
            if (time1 != null && time2 != null)
            {
                // get the first and last datetimes from our local database
                // to show a meaningful GUI
                foreach (DataRow time1row in time1.Rows)
                {
                    // The datetime column is an INTEGER. It is converted through its string form,
                    // so a non-numeric value would throw here, outside the try block.
                    info.db_firsttime = Convert.ToInt64(time1row[0].ToString());
                    break;
                }

                foreach (DataRow time2row in time2.Rows)
                {
                    info.db_lasttime = Convert.ToInt64(time2row[0].ToString());
                    break;
                }
            }
        }


        // call SQL read statement
        public static DataTable ReadDataTable(string query)
        {
            if (info.use_mysql)
            {
                return MySqlSpotStore.readToDatatable(query);
            }

            DataTable dt = null;
            lock (sqliteLock)
            {
                if (mysqldebugmsg)
                    info.diag("MYSQL", "Begin ReadDataTable [" + query + "]");
                try
                {
                    open();
                    dt = read(query);
                    close();
                }
                catch
                {
                    close();
                }
                if (mysqldebugmsg)
                    info.diag("MYSQL", "End ReadDataTable");
            }
            return dt;
        }

        // write a SQL command (i.e. DELETE)
        public static void WriteSQLcommand(string cmd)
        {
            if (info.use_mysql)
            {
                MySqlSpotStore.WriteSQLcommand(cmd);
                return;
            }
            if (mysqldebugmsg)
                info.diag("MYSQL","Begin WriteSQLcommand");

            lock (sqliteLock)
            {
                try
                {
                    open();
                    write(cmd);
                    close();
                }
                catch
                {
                    close();
                }
            }

            if (mysqldebugmsg)
                info.diag("MYSQL", "End WriteSQLcommand");
        }

        // write CallListEntrys to DB
        public static void WriteData(List<CallListEntry> celist,string source)
        {
            if (celist.Count == 0)
                return;

            if(info.use_mysql)
            {
                MySqlSpotStore.WriteData(celist,source);
                return;
            }

            lock (sqliteLock)
            {
                bool bBreak = false;

                if (mysqldebugmsg)
                    info.diag("MYSQL", source + ": Begin WriteData");
                try
                {
                    // Walks the list in batches of up to 5000 entries, each on its own connection
                    // and transaction. For example, 12000 entries give batches of 5000, 5000 and
                    // 2000. The loop ends only through bBreak or an exception, since anzahl never
                    // changes.
                    int anzahl = celist.Count;
                    int celist_ptr = 0;
                    while (anzahl > 0)
                    {
                        if (mysqldebugmsg)
                            info.diag("MYSQL", source + ": Do WriteData " + celist_ptr.ToString());
                        open();
                        BeginTransaction();
                        for (int cnt = 0; cnt < 5000; cnt++)
                        {
                            write(celist[celist_ptr++]);
                            // The last entry, or a cleared info.RunThread, ends the loop after the
                            // current entry. The rows written so far in this batch are still
                            // committed below.
                            if (celist_ptr == anzahl || info.RunThread == false)
                            {
                                bBreak = true;
                                break;
                            }
                        }
                        Commit();
                        close();
                        if (mysqldebugmsg)
                            info.diag("MYSQL", source + ": Fin WriteData " + celist_ptr.ToString());
                        if (bBreak)
                            break;
                        // Pauses between batches while still holding sqliteLock, so other SQLite
                        // callers wait for the whole list to finish.
                        Thread.Sleep(50);
                    }
                }
                catch
                {
                    // An exception anywhere in a batch abandons the rest of the list. Only the
                    // connection is closed here; Commit is not called for that batch.
                    close();
                }
                if (mysqldebugmsg)
                    info.diag("MYSQL", source + ": End WriteData");
            }
        }


        // ------------------------------------
        // write SQL
        // ------------------------------------
        static private void write(string cmd, params object[] values)
        {
            try
            {
                if (info.ostype == 0)
                {
                    using (SQLiteCommand Wdbcmd = Wconnection.CreateCommand())
                    {
                        Wdbcmd.CommandText = cmd;
                        for (int i = 0; i < values.Length; i++)
                            Wdbcmd.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                        Wdbcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqliteCommand dbcmd = connection.CreateCommand())
                    {
                        dbcmd.CommandText = cmd;
                        for (int i = 0; i < values.Length; i++)
                            dbcmd.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                        dbcmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                info.diag("MYSQL","sqlitewr1: " + e.ToString());
            }
        }

        public static void delete(long itime,string call)
        {
            if (info.use_mysql)
            {
                MySqlSpotStore.delete(itime, call);
                return;
            }
            try {
                string cmd = "delete from SPOTS where datetime=" +
                    itime + 
                    " AND callsign=@p0";
                lock (sqliteLock)
                {
                    open();
                    write(cmd, call);
                    close();
                }
            }
            catch(Exception e)
            {
                info.diag("MYSQL","sqlitewr2-delete: " + e.ToString());
            }
        }

        static private void write(CallListEntry ce)
        {
            try
            {
                int bandindex = info.getBandIndex(ce.qrgHz);
                // INSERT OR IGNORE skips a spot whose (datetime, callsign, qrg, reporter) key
                // already exists, so writing the same spots again adds no duplicates.
                string txt = "INSERT OR IGNORE INTO SPOTS(" +
                        "datetime," +
                        "callsign," +
                        "qrg," +
                        "snr," +
                        "qthloc," +
                        "dBm," +
                        "reporter," +
                        "rptr_qthloc," +
                        "distance," +
                        "band" +
                        ") VALUES(" +
                        ce.itime + "," +
                        "@p0," +
                        ce.qrgHz + "," +
                        ce.snr + "," +
                        "@p1," +
                        ce.dBm + "," +
                        "@p2," +
                        "@p3," +
                        ce.distance + "," +
                        bandindex +
                        ")";
                write(txt, ce.call, ce.qthloc, ce.reporter, ce.rptr_qthloc);
            }
            catch (Exception e)
            {
                info.diag("MYSQL","sqlitewr2: " + e.ToString());
            }
        }

        // ------------------------------------
        // read SQL
        // ------------------------------------
        static private DataTable read(string cmd)
        {
            try
            {
                DataTable dt = new DataTable("SPOTS");
                if (info.ostype == 0)
                {
                    using (SQLiteCommand Wdbcmd = Wconnection.CreateCommand())
                    {
                        Wdbcmd.CommandText = cmd;
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(Wdbcmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
                else
                {
                    using (SqliteCommand dbcmd = connection.CreateCommand())
                    {
                        dbcmd.CommandText = cmd;
                        using (SqliteDataAdapter da = new SqliteDataAdapter(dbcmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
                return dt;
            }
            catch
            {
                return null;
            }
        }
    }






    public static class MySqlSpotStore
    {
        /// <summary>
        /// Replaced in createDatabase with a connection string built from the info settings before
        /// any query runs.
        /// </summary>
        static string str = "server=192.168.0.2;user=wspruser;port=3306;password=PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Gate for the server connection: every method except WriteSQLcommand does nothing, or
        /// returns null, while this is false. createDatabase sets it once the database is known to
        /// exist or has been built.
        /// </summary>
        static bool ready = false;
        /// <summary>
        /// Compared with the first cell of the VERSION table. Any other value makes createDatabase
        /// drop and rebuild the whole database.
        /// </summary>
        static string dbversion = "364";

        // create the WSPR database and fill the standard tables
        public static void createDatabase()
        {
            // The connection string has no database name; every operation selects the WSPR
            // database itself with "use WSPR".
            str = "server=" + info.mysql_ipaddress + ";user=" + info.mysql_user + ";port=3306;password=" + info.mysql_pw;
            info.diag("MYSQL", "Connecting to mysql database: server=" + info.mysql_ipaddress + ";user=" + info.mysql_user);

            try
            {
                info.diag("MYSQL", "test if database exists");
                // readToDatatable refuses to run while ready is false, so ready is raised just for
                // this existence check and lowered again. The "use WSPR" it issues fails
                // harmlessly when the database is missing, because MySqlExec swallows the error.
                ready = true;
                DataTable db = readToDatatable("SHOW DATABASES LIKE \"WSPR\";");
                ready = false;
                if (db != null && db.Rows.Count != 0)
                {
                    ready = true;
                    info.diag("MYSQL", "database exists, check version");
                    DataTable dt = readToDatatable("select * from VERSION;");
                    // Only an exact match of the trimmed first cell with dbversion keeps the
                    // existing database. A missing or empty VERSION table counts as outdated.
                    if (dt != null && dt.Rows.Count != 0 && dt.Rows[0][0].ToString().Trim() == dbversion)
                    {
                        info.diag("MYSQL", "database exists and is up to date");
                        return; // database exists and has the expected version
                    }
                    else
                    {
                        // database exists but is outdated or unknown version. Delete it! User is warned so there are no surprises.
                        info.diag("MYSQL", "database exists but is an older version. Delete it and build a new database");
                        try
                        {
                            using (MySqlConnection conn = new MySqlConnection(str))
                            {
                                conn.Open();
                                // Dropping the database discards every stored spot. Errors are
                                // ignored and creation is attempted anyway.
                                MySqlExec("DROP DATABASE `WSPR`;", conn);
                                conn.Close();
                            }
                        }
                        catch { }
                    }
                }

                info.diag("MYSQL", "create new database");
                using (MySqlConnection conn = new MySqlConnection(str))
                {
                    conn.Open();
                    // IF NOT EXISTS together with MySqlExec's handling of "already exists" means a
                    // partly built earlier database does not stop this step. Table creation that
                    // hits existing tables just returns false.
                    MySqlExec("CREATE DATABASE IF NOT EXISTS WSPR;", conn);
                    MySqlExec("use WSPR;", conn);
                    MySqlExec("CREATE TABLE SPOTS  (\r\n" +
                              "datetime BIGINT,\r\n" +
                              "callsign VARCHAR(15) NOT NULL,\r\n" +
                              "qrg INT NOT NULL,\r\n" +
                              "snr INT DEFAULT 0,\r\n" +
                              "qthloc VARCHAR(6),\r\n" +
                              "dBm INT DEFAULT 0,\r\n" +
                              "reporter VARCHAR(15) NOT NULL,\r\n" +
                              "rptr_qthloc VARCHAR(6) DEFAULT \"JJ00AA\",\r\n" +
                              "distance INT UNSIGNED DEFAULT 0,\r\n" +
                              "band INT DEFAULT 0,\r\n" +
                              "PRIMARY KEY(datetime,callsign,qrg,reporter)\r\n" +
                              ")", conn);
                    MySqlExec("ALTER TABLE SPOTS ADD INDEX (datetime);", conn);
                    MySqlExec("ALTER TABLE SPOTS ADD INDEX (callsign);", conn);
                    MySqlExec("ALTER TABLE SPOTS ADD INDEX (band);", conn);
                    MySqlExec("ALTER TABLE SPOTS ADD INDEX (reporter);", conn);
                    MySqlExec("CREATE TABLE ARCHIVE ( spotarchive VARCHAR(25) NOT NULL, PRIMARY KEY(spotarchive))", conn);
                    MySqlExec("CREATE TABLE VERSION ( ver VARCHAR(25) NOT NULL, PRIMARY KEY(ver))", conn);
                    // Stores the current dbversion, so the next start finds a matching version and
                    // keeps the data.
                    MySqlExec("INSERT INTO VERSION(ver) VALUES(" + dbversion + ");", conn);
                    conn.Close();
                    ready = true;
                    info.diag("MYSQL", "Connected");
                }
            }
            catch (Exception e) {
                // Any failure is only written to the console. No error reaches the caller, and
                // ready keeps whatever value it last had.
                Console.WriteLine("Open: " + e.ToString());
             }
        }

        static bool MySqlExec(string s, MySqlConnection conn, params object[] values)
        {
            // execute SQL on mySQL server
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(s, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                        myCommand.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // ignored: "database exists", which ist returned when a new database with the same name is created
                string err = e.ToString();
                if (!err.Contains("already exists"))
                {
                    Console.WriteLine("MySqlExec: " + err);
                }
                return false;
            }
            return true;
        }

        // read DB and return DataTable
        static public DataTable readToDatatable(string query)
        {
            if (!ready)
                return null;
            DataTable dt = new DataTable("DT");

            try
            {
                // read DB query into our table
                using (MySqlConnection conn = new MySqlConnection(str))
                {
                    conn.Open();
                    MySqlExec("SET sql_mode = '';", conn);
                    MySqlExec("use WSPR;", conn);
                    MySqlCommand myCommand = new MySqlCommand(query, conn);
                    // The query is executed once here and then run again by the adapter's Fill,
                    // which is what fills the table.
                    myCommand.ExecuteNonQuery();

                    MySqlDataAdapter myAdapter = new MySqlDataAdapter();
                    myAdapter.SelectCommand = myCommand;
                    myAdapter.Fill(dt);
                    conn.Close();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(query + " readToDatatable: " + e.ToString());
                dt = null;
            }
            return dt;
        }

        // first / last entry from DB
        public static void firstlast()
        {
            if (!ready)
                return;

            DataTable time1 = null;
            DataTable time2 = null;
            try
            {
                time1 = readToDatatable("select datetime from SPOTS ORDER BY datetime ASC LIMIT 1");
                time2 = readToDatatable("select datetime from SPOTS ORDER BY datetime DESC LIMIT 1");
            }
            catch { }

            if(time1 != null && time2 != null)
            {
                // get the first and last datetimes from our local database
                // to show a meaningful GUI
                foreach (DataRow time1row in time1.Rows)
                {
                    info.db_firsttime = Convert.ToInt64(time1row[0].ToString());
                    break;
                }

                foreach (DataRow time2row in time2.Rows)
                {
                    info.db_lasttime = Convert.ToInt64(time2row[0].ToString());
                    break;
                }
            }
        }

        // write an SQL command (i.e. DELETE)
        public static void WriteSQLcommand(string cmd)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(str))
                {
                    conn.Open();
                    MySqlExec("use WSPR;", conn);
                    MySqlExec(cmd, conn);
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("WriteSQLcommand: " + e.ToString());
            }
        }


        /// <summary>
        /// Uses the same 5000-row batching as the SQLite WriteData, but with explicit START
        /// TRANSACTION and COMMIT statements on a new connection per batch. Any exception silently
        /// abandons the rest of the list.
        /// </summary>
        static public void WriteData(System.Collections.Generic.List<CallListEntry> celist, string source)
        {
            if (!ready)
                return;
            bool bBreak = false;
            try
            {
                int anzahl = celist.Count;
                int celist_ptr = 0;
                while (anzahl > 0)
                {
                    using (MySqlConnection conn = new MySqlConnection(str))
                    {
                        conn.Open();
                        MySqlExec("use WSPR;", conn);
                        MySqlExec("START TRANSACTION", conn);
                        for (int cnt = 0; cnt < 5000; cnt++)
                        {
                            write(celist[celist_ptr++], conn);
                            if (celist_ptr == anzahl || info.RunThread == false)
                            {
                                bBreak = true;
                                break;
                            }
                        }
                        MySqlExec("COMMIT", conn);
                        conn.Close();
                        // A cleared info.RunThread or the end of the list stops the loop after the
                        // current batch is committed. Otherwise the loop pauses 50 ms and opens a
                        // new connection for the next batch.
                        if (bBreak)
                            break;
                        Thread.Sleep(50);
                    }
                }
            }
            catch { }
        }

        // write one SQL record
        static void write(CallListEntry ce, MySqlConnection conn)
        {
            if (!ready)
                return;
            try
            {
                int bandindex = info.getBandIndex(ce.qrgHz);
                string cmd = "INSERT IGNORE INTO SPOTS(" +
                        "datetime," +
                        "callsign," +
                        "qrg," +
                        "snr," +
                        "qthloc," +
                        "dBm," +
                        "reporter," +
                        "rptr_qthloc," +
                        "distance," +
                        "band" +
                        ") VALUES(" +
                        ce.itime + "," +
                        "@p0," +
                        ce.qrgHz + "," +
                        ce.snr + "," +
                        "@p1," +
                        ce.dBm + "," +
                        "@p2," +
                        "@p3," +
                        ce.distance + "," +
                        bandindex +
                        ")";
                MySqlExec(cmd, conn, ce.call, ce.qthloc, ce.reporter, ce.rptr_qthloc);
            }
            catch (Exception e)
            {
                info.diag("MYSQL", "sqlitewr2: " + e.ToString());
            }
        }

        // delete one SQL record
        public static void delete(long itime, string call)
        {
            if (!ready)
                return;
            try
            {
                string cmd = "delete from SPOTS where datetime=" +
                    itime +
                    " AND callsign=@p0";
                using (MySqlConnection conn = new MySqlConnection(str))
                {
                    conn.Open();
                    MySqlExec("use WSPR;", conn);
                    MySqlExec(cmd, conn, call);
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("delete: " + e.ToString());
            }
        }
    }





    public static class PttControl
    {
        /// <summary>
        /// One SerialPort object is reused by every Open and Close. portisopen mirrors whether the
        /// last Open succeeded and no Close has happened since.
        /// </summary>
        private static SerialPort sp = new SerialPort();
        public static bool portisopen = false;

        /// <summary>
        /// One Process object is reused for each script-driven PTT switch. It is started without
        /// waiting for it to finish.
        /// </summary>
        private static Process proc_ptt = new Process();

        public static bool isOpen()
        {
            return portisopen;
        }

        /// <summary>
        /// Does nothing unless the port was opened. Errors from closing are ignored, and the flag
        /// is always cleared.
        /// </summary>
        public static void Close()
        {
            if (!portisopen)
                return;
            try
            {
                sp.Close();
                info.diag("PTT", "port closed");
            }
            catch { }
            portisopen = false;
        }

        /// <summary>
        /// Closes any earlier use of the port first, ignoring errors, so Open can be called again
        /// after a failure. It returns false, and leaves portisopen false, when the port cannot be
        /// opened.
        /// </summary>
        public static bool Open()
        {
            try
            {
                sp.Close();
            }
            catch { }

            try
            {
                sp.PortName = info.pttPortName;
                sp.BaudRate = 115200;
                sp.ReadTimeout = 10;
                sp.WriteTimeout = 1000;
                sp.Handshake = System.IO.Ports.Handshake.XOnXOff;
                sp.Open();
                info.diag("PTT", "PTT-port open " + info.pttPortName);
                portisopen = true;
            }
            catch (Exception)
            {
                portisopen = false;
                return false;
            }
            return true;
        }

        // wenn der PTT über einen SIlicon Labs USB Serial Port geschaltet wird
        // dann flisst Strom in den PTT-Schaltkreis (eigener Stromfluss)
        // wenn der PTT über einen Prolific-Chip geschaltet wird
        // dann muss aus den Rigbridge Daten mit DTR/RTS der PTT geschaltet werden
        public static void setPTT(bool onoff)
        {
            // PTT switching only happens when info.txmode is 2; in every other mode the call does
            // nothing.
            if (info.txmode != 2)
                return;
            if (info.pttmode == 0)
            {
                // via wire
                if (!isOpen())
                    return;
                try
                {
                    if (onoff)
                    {
                        info.diag("PTT", "PTT ON");
                        // info.pttrev inverts the line levels. Normally ON raises both RTS and
                        // DTR; when reversed, ON lowers them and OFF raises them.
                        if (!info.pttrev)
                        {
                            sp.RtsEnable = true;
                            sp.DtrEnable = true;
                        }
                        else
                        {
                            sp.RtsEnable = false;
                            sp.DtrEnable = false;
                        }
                    }
                    else
                    {
                        info.diag("PTT", "PTT OFF");
                        if (!info.pttrev)
                        {
                            sp.RtsEnable = false;
                            sp.DtrEnable = false;
                        }
                        else
                        {
                            sp.RtsEnable = true;
                            sp.DtrEnable = true;
                        }
                    }
                }
                catch
                {
                    // After an error the port stays closed, and later calls return at once because
                    // isOpen is false, until Open is called again.
                    info.diag("PTT", "PTT-port error, close and reopen port");
                    Close();
                }
            }
            else
            {
                // via script
                try
                {
                    // The script gets " T 1" or " T 0" appended to its own arguments. For example,
                    // hopscript "rigctl -m 2" with onoff true starts "rigctl" with the arguments
                    // "-m 2 T 1". An empty script switches nothing.
                    string script = info.hopscript.Trim();
                    if (script.Length == 0)
                        return;
                    // A space separates the program from its arguments; without one, all is the
                    // program.
                    int pos = script.IndexOf(' ');
                    if (pos < 0)
                        pos = script.Length;
                    string command = script.Substring(0, pos).Trim();
                    string para = script.Substring(pos).Trim();
                    para = para + " T " + (onoff ? "1" : "0");
                    info.diag("PTT", "handle PTT " + command + " : " + para);
                    proc_ptt.EnableRaisingEvents = false;
                    proc_ptt.StartInfo.FileName = command;
                    proc_ptt.StartInfo.Arguments = para;
                    proc_ptt.Start();
                }
                catch
                {
                    info.diag("PTT","rigctl PTT error");
                }
            }
        }
    }







    /// <summary>
    /// Fetches and caches a station picture for a callsign on its own thread. showCall hands over
    /// the callsign through the call field, and the UI reads newpic and getPic to show the result.
    /// </summary>
    public class QrzLookup
    {
        /// <summary>
        /// Set when a picture is ready to load, whether from the cache or after a download. getPic
        /// clears it.
        /// </summary>
        public bool newpic;
        /// <summary>
        /// Set by the lookup thread when the last download found no picture or failed.
        /// </summary>
        public bool nopic;
        public bool qthstringvalid;
        /// <summary>
        /// Holds the downloaded picture bytes; buflen counts the valid ones. A buflen above zero
        /// also means a picture can be loaded, which is why showCall sets it to 1 on a cache hit.
        /// </summary>
        private byte[] buf = new byte[1000000];
        private int buflen = 0;
        private Thread qrzthread;
        /// <summary>
        /// Shared with qrzloop: a value longer than two characters is a pending lookup, and " "
        /// means nothing is pending.
        /// </summary>
        private string call = "";
        public string piccall = "";
        public string qthstring = "";


        /// <summary>
        /// The thread starts at once and runs until info.RunThread is cleared.
        /// </summary>
        public QrzLookup()
        {
            qrzthread = new Thread(qrzloop);
            qrzthread.Name = "qrzWspr";
            qrzthread.Start();
        }

        /// <summary>
        /// Join only returns after qrzloop sees info.RunThread cleared, so that flag must be
        /// cleared before calling Stop.
        /// </summary>
        public void Stop()
        {
            qrzthread.Join();
        }


        public void showCall(string c)
        {
            if (!info.showdata)
                return;
            // dies kann ein Contest-Callzeichen sein
            // TF3KH/TF3KH TF/DF0XX
            // ignorieren wir erstmal
            string s = c.ToUpper().Replace('<', ' ').Replace('>', ' ').Replace('.',' ').Trim();
            if (s.Contains("-") || s.Contains("/"))
                return;

            // On a cache hit, call is set to " " so any pending download is cancelled, and the
            // cached picture is offered right away through newpic.
            if (File.Exists(info.myFilePath("pic/" + s + ".jpg")))
            {
                // Bild ist schon im Cache
                buflen = 1;
                call = " ";
                piccall = s;
                newpic = true;
                return;
            }
            qthstringvalid = false;
            call = s;
        }

        /// <summary>
        /// Loads the cached JPEG for piccall and clears newpic. Returns null if nothing was fetched
        /// or the file is missing.
        /// </summary>
        public Bitmap getPic()
        {
            if (buflen > 0)
            {
                newpic = false;
                string fileName = info.myFilePath("pic/" + piccall + ".jpg");
                if (File.Exists(fileName))
                    return new Bitmap(fileName);
            }
            return null;
        }

        /// <summary>
        /// Decodes the first buflen bytes as an image and saves a copy as JPEG under pic/. Any
        /// error, such as bytes that are not a picture, is ignored, so nothing is written.
        /// </summary>
        private void savePIC(string piccall,byte[] buf,int buflen)
        {
            try
            {
                if (!Directory.Exists(info.myFilePath("pic")))
                    Directory.CreateDirectory(info.myFilePath("pic"));

                using (var ms = new MemoryStream(buf, 0, buflen))
                {
                    using (var img = new Bitmap(ms))
                    {
                        string fileName = info.myFilePath("pic/" + piccall + ".jpg");
                        using (var img1 = new Bitmap(img))
                        {
                            img1.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        
        private void qrzloop()
        {
            while (info.RunThread)
            {
                // call is set by showCall on another thread. This loop polls it once a second, and
                // " " marks it as done; a call set during the lookup is kept for the next pass.
                if (call.Length > 2)
                {
                    string c = call;
                    // nopic becomes true when the page or the picture could not be fetched.
                    nopic = !getQrzComData();
                    if (call == c)
                        call = " ";
                }
                Thread.Sleep(1000);
            }
        }

        private bool getQrzComData()
        {
            // ok is true when the page and picture were both fetched. It is false on any failure
            // or when no picture is found.
            bool ok = true;
            string incstr = "";
            // The page address is built from the pending call. piccall is set to the same call, so
            // the cached file name matches the call that was looked up.
            string URLstr = "http://www.qrz.com/db/" + call;
            piccall = call;

            HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(URLstr);
            webreq.Timeout = 5000;
            try
            {
                using (HttpWebResponse webresp = (HttpWebResponse)webreq.GetResponse())
                {
                    Stream st = webresp.GetResponseStream();
                    byte[] buf = new byte[5000];
                    int len;
                    while ((len = st.Read(buf, 0, buf.Length)) > 0)
                    {
                        // The page is read in 5000-byte chunks and joined into one string for the
                        // search below.
                        incstr += info.ByteArrayToString(buf, 0, len);
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception) { ok = false; }
            // The picture address is the text between content=" and the next "\" />". For example,
            // content="X" /> yields X.
            string findstr = "<meta property=\"og:image\" content=\"";
            int pos = incstr.IndexOf(findstr);
            if (pos > 0)
            {
                pos = pos + findstr.Length;
                int pos1 = incstr.Substring(pos).IndexOf("\" />");
                if (pos1 > 0)
                {
                    string picfString = incstr.Substring(pos, pos1);
                    HttpWebRequest webreq1 = (HttpWebRequest)WebRequest.Create(picfString);
                    webreq1.Timeout = 5000;
                    try
                    {
                        using (HttpWebResponse webresp1 = (HttpWebResponse)webreq1.GetResponse())
                        {
                            Stream st = webresp1.GetResponseStream();
                            int counter = 0;
                            byte[] buff = new byte[1000];
                            // buflen is reset here, so a download that fails partway leaves only
                            // the bytes that were received.
                            buflen = 0;
                            while ((counter = st.Read(buff, 0, buff.Length)) > 0)
                            {
                                // When the program is ending, the download is abandoned at once.
                                // Nothing is saved and newpic is left unchanged.
                                if (info.RunThread == false) return false; // programmende..
                                for (int i = 0; i < counter; i++ )
                                {
                                    buf[buflen++] = buff[i];
                                    // Stops copying once the 1,000,000-byte buffer is full; the
                                    // bytes past that point are dropped.
                                    if (buflen >= buf.Length) break;
                                }
                                Thread.Sleep(10);
                            }
                            newpic = true;
                            savePIC(piccall,buf,buflen);
                        }
                    }
                    catch (Exception) { ok = false; }
                }
            }
            else ok = false;

            return ok;
        }


        /// <summary>
        /// Logs in to obtain a session id, then fetches XML for call. On success it fills qthstring
        /// with "piccall&amp;name&amp;street&amp;qth&amp;country". Each response is read with a
        /// single Read, so only the first chunk (up to 1000 or 10000 bytes) is parsed.
        /// </summary>
        private bool getHamQthData()
        {
            qthstringvalid = false;
            qthstring = piccall;

            String incstr = "";
            String id = "";
            HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create("http://www.hamqth.com/xml.php?u=USERNAME_PLACEHOLDER&p=PASSWORD_PLACEHOLDER");
            webreq.Timeout = 5000;
            try
            {
                using (HttpWebResponse webresp = (HttpWebResponse)webreq.GetResponse())
                {
                    Stream st = webresp.GetResponseStream();
                    int len = 0;
                    byte[] buf = new byte[1000];
                    if ((len = st.Read(buf, 0, buf.Length)) > 0)
                    {
                        incstr = info.ByteArrayToString(buf, 0, len);

                        if (incstr.ToLower().Contains("error"))
                            return false;

                        // The 12 skips the length of "<session_id>". The id is the text up to the
                        // closing tag.
                        incstr = incstr.Substring(incstr.IndexOf("<session_id>") + 12);
                        id = incstr.Substring(0, incstr.IndexOf("</session_id>"));
                        HttpWebRequest webreq1 = (HttpWebRequest)WebRequest.Create("http://www.hamqth.com/xml.php?id=" + id + "&callsign=" + call + "&prg=wsprlinux");
                        webreq1.Timeout = 1000;
                        try
                        {
                            Stream st1 = ((HttpWebResponse)webreq1.GetResponse()).GetResponseStream();
                            int len1 = 0;
                            byte[] buf1 = new byte[10000];
                            if ((len1 = st1.Read(buf1, 0, buf1.Length)) > 0)
                            {
                                string incstr1 = info.ByteArrayToString(buf1, 0, len1);

                                if (incstr1.Contains("Callsign not found"))
                                    return false;

                                string name = " ";
                                int p = incstr1.IndexOf("<adr_name>");
                                if (p != -1)
                                {
                                    // incstr1 is cut to start at the name tag, so later searches
                                    // only see the text after it. The street and the other fields
                                    // are found only if they come after the name in the XML.
                                    incstr1 = incstr1.Substring(p);
                                    // The 10 skips "<adr_name>". A missing name or street leaves "
                                    // " in its place.
                                    name = incstr1.Substring(10, incstr1.IndexOf("</adr_name>") - 10);
                                }
                                else name = " ";

                                string street = " ";
                                p = incstr1.IndexOf("<adr_street1>");
                                if (p != -1)
                                {
                                    incstr1 = incstr1.Substring(p);
                                    // The 13 skips "<adr_street1>".
                                    street = incstr1.Substring(13, incstr1.IndexOf("</adr_street1>") - 13);
                                }
                                else street = " ";

                                string qth = " ";
                                try
                                {
                                    string temp1 = incstr1.Substring(incstr1.IndexOf("<adr_city>"));
                                    // The city field is tried first, skipping the 10 characters of
                                    // "<adr_city>". If that fails, the qth field is tried,
                                    // skipping the 5 characters of "<qth>", and " " is used if
                                    // both fail.
                                    qth = temp1.Substring(10, temp1.IndexOf("</adr_city>") - 10);
                                }
                                catch
                                {
                                    try
                                    {
                                        string temp1 = incstr1.Substring(incstr1.IndexOf("<qth>"));
                                        qth = temp1.Substring(5, temp1.IndexOf("</qth>") - 5);
                                    }
                                    catch { qth = " "; }
                                }

                                // The country field is required. If it is missing, Substring
                                // throws, the outer catch returns false, and qthstringvalid stays
                                // false.
                                string temp = incstr1.Substring(incstr1.IndexOf("<adr_country>"));
                                string country = temp.Substring(13, temp.IndexOf("</adr_country>") - 13);

                                // The '&' separators let readers split the result back into
                                // callsign, name, street, place and country.
                                qthstring = piccall + "&" + name + "&" + street + "&" + qth + "&" + country;
                                qthstringvalid = true;

                                return true;
                            }
                        }
                        catch (Exception) { return false; }
                    }
                }
            }
            catch(Exception) {}
            return false;
        }
    }
}
