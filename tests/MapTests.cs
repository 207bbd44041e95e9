/*
 * Draws the locator map into a 400×300 bitmap and checks for red pixels where the reporters'
 * stations and their fields should appear. info.LLToXY gives offsets from the middle, so the tests
 * add 200 and 150.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace wsprlinux.Tests
{
    public class MapTests : TestEnv
    {
        static bool red(Color c)
        {
            return c.R > 150 && c.G < 80 && c.B < 80;
        }

        static int redPixels(Bitmap b)
        {
            int n = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                    if (red(b.GetPixel(x, y)))
                        n++;
            return n;
        }

        [Fact]
        public void StationsAndFieldsAreDrawnWhereTheLocatorLies()
        {
            map m = new map { center_long = 7, center_lat = 51, zoom = 3, maplinecenter = "JO31KM" };
            grid g = new grid(400, 300);
            MaidenheadLocator.LatLong ll = new MaidenheadLocator().LocatorToLatLong("IO91WM");
            // The station's offset is computed with the same centre and zoom that the map m uses,
            // so it can be compared with the drawing.
            Point p = info.LLToXY(ll.Long, ll.Lat, m.center_long, m.center_lat, m.zoom);
            Point f = info.LLToXY(-10, 55, m.center_long, m.center_lat, m.zoom);  // middle of field IO

            // An empty qthlist makes getPoints return null, and nothing red may be drawn then.
            info.qthlist = new List<string>();
            using (Bitmap b = new Bitmap(400, 300))
            using (Graphics gr = Graphics.FromImage(b))
            {
                g.DrawGrid(gr, m);
                g.DrawStations(gr, m);
                g.DrawFields(gr, m);
                Assert.Equal(0, redPixels(b));
            }

            info.qthlist = new List<string> { "IO91WM" };
            using (Bitmap b = new Bitmap(400, 300))
            using (Graphics gr = Graphics.FromImage(b))
            {
                g.DrawStations(gr, m);
                Assert.True(red(b.GetPixel(200 + p.X, 150 + p.Y)));
                // DrawStations marks only the station's point, not its field.
                Assert.False(red(b.GetPixel(200 + f.X, 150 + f.Y)));
                g.DrawFields(gr, m);
                Assert.True(red(b.GetPixel(200 + f.X, 150 + f.Y)));
                // At zoom 3, a point 70 pixels right of the field's middle is not covered by the
                // field's mark.
                Assert.False(red(b.GetPixel(200 + f.X + 70, 150 + f.Y)));
            }
        }
    }
}
