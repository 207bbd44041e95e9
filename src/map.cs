using System.Collections.Generic;

namespace wsprlinux
{
    /// <summary>
    /// What the locator map shows: its middle, its zoom and the locator the station lines start at.
    /// </summary>
    public class map
    {
        public double center_long = 0;
        public double center_lat = 0;
        public int zoom = 1;
        public string maplinecenter = "";

        // the reporters' locators of info.qthlist as points, null while there are none
        public List<dlatlon> getPoints()
        {
            List<string> locs = info.qthlist;
            if (locs == null || locs.Count == 0)
                return null;
            MaidenheadLocator ml = new MaidenheadLocator();
            List<dlatlon> points = new List<dlatlon>();
            foreach (string loc in locs)
                points.Add(new dlatlon { ll = ml.LocatorToLatLong(loc) });
            return points;
        }
    }

    public class dlatlon
    {
        public MaidenheadLocator.LatLong ll;
    }
}
