using System;

namespace wsprlinux
{
    /// <summary>
    /// One spot as stored in the SPOTS table.
    /// </summary>
    public class CallListEntry
    {
        public long itime;          // 10-second units (DateTime.Ticks / 10^8)
        public string call, qthloc, reporter, rptr_qthloc;
        public int qrgHz, snr, dBm, distance;

        // one line of the monthly archive: id, unix time, reporter, reporter's locator, snr, MHz,
        // call, locator, dBm, drift, distance, azimuth, band, version, code
        public void setDownloadString(string line)
        {
            string[] f = line.Split(',');
            itime = new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt64(f[1])).Ticks / 100000000;
            reporter = f[2];
            rptr_qthloc = f[3];
            snr = Convert.ToInt32(f[4]);
            callqrg cq = new callqrg(f[6], f[5], f[8]);
            call = cq.call;
            qrgHz = cq.qrgHz;
            qthloc = f[7];
            dBm = Convert.ToInt32(cq.dBm);
            distance = Convert.ToInt32(f[10]);
        }
    }
}
