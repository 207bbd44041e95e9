/*
 * Writes two spots through SpotStore, reads them back, checks the first and last stored times and
 * deletes one. The same routine runs against SQLite and, with use_mysql set, against a local
 * MariaDB after its database is created.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace wsprlinux.Tests
{
    public class StorageTests : TestEnv
    {
        static List<CallListEntry> spots()
        {
            CallListEntry a = new CallListEntry();
            a.setDownloadString("1,1700000000,XX1AB,JO31km,-12,7.040123,ZZ3EF,IO91wm,23,0,484,270,7,2.6,0");
            CallListEntry b = new CallListEntry();
            b.setDownloadString("2,1700000120,ZZ3EF,IO91wm,-20,14.097100,XX1AB,JO31km,37,0,484,90,14,2.6,0");
            return new List<CallListEntry> { a, b };
        }

        void writeReadDelete()
        {
            SpotStore.WriteSQLcommand("DELETE FROM SPOTS");
            SpotStore.WriteData(spots(), "test");
            // Writing the same spots twice must still leave two rows, so a spot that is already
            // stored is not added again.
            SpotStore.WriteData(spots(), "test");
            DataTable dt = SpotStore.ReadDataTable("select datetime, callsign, qrg, snr, reporter, band from SPOTS order by datetime");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("ZZ3EF", dt.Rows[0][1].ToString());
            Assert.Equal("7040123", dt.Rows[0][2].ToString());
            Assert.Equal("-12", dt.Rows[0][3].ToString());
            // The stored band is not the archive's band field: 7 becomes 5 and 14 becomes 7.
            Assert.Equal("5", dt.Rows[0][5].ToString());
            Assert.Equal("7", dt.Rows[1][5].ToString());

            SpotStore.firstlast();
            // Times are in 10-second units since year 1. 1700000000 s after 1970 is
            // 638355968000000000 ticks, and dividing by 100000000 gives 6383559680. The second
            // spot is 120 s later, which adds 12.
            Assert.Equal(6383559680L, info.db_firsttime);
            Assert.Equal(info.db_firsttime + 12, info.db_lasttime);

            SpotStore.delete(info.db_firsttime, "ZZ3EF");
            dt = SpotStore.ReadDataTable("select callsign from SPOTS");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("XX1AB", dt.Rows[0][0].ToString());
        }

        [Fact]
        public void SpotsAreWrittenReadAndDeletedInSqlite()
        {
            writeReadDelete();
        }

        [Fact]
        public void SpotsAreWrittenReadAndDeletedInMariaDB()
        {
            info.use_mysql = true;
            info.mysql_ipaddress = "127.0.0.1";
            info.mysql_user = "wspruser";
            info.mysql_pw = "wsprpw";
            MySqlSpotStore.createDatabase();
            writeReadDelete();
        }
    }
}
