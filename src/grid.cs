/*
 * Draws map overlays onto a surface of xsize × ysize pixels: latitude and longitude lines with
 * Maidenhead field letters, and the stations from map.getPoints. Stations appear either as dots
 * joined to the reference locator, or as filled 20°×10° fields or 2°×1° squares. info.LLToXY gives
 * offsets from the image centre, so each method adds half the size to place a point; a smaller Y
 * lies further north, as the rectangle maths in DrawFields relies on. The methods share only the
 * size and the two pens, so they can be called in any order, and later calls paint on top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace wsprlinux
{
    public class grid
    {
        Pen mpgray = new Pen(new SolidBrush(System.Drawing.Color.Gray));
        Pen mpyellow = new Pen(new SolidBrush(System.Drawing.Color.Yellow));

        int xsize = 100;
        int ysize = 100;

        public grid(int xs, int ys)
        {
            xsize = xs;
            ysize = ys;
        }

        /// <summary>
        /// Latitude lines come every 1° and longitude lines every 2°, both counted in tenths of a
        /// degree. Lines on multiples of 10° latitude or 20° longitude are yellow. The others are
        /// gray and drawn only above zoom 3. A line is skipped unless its offset lies strictly
        /// inside the half-size bounds.
        /// </summary>
        public void DrawGrid(Graphics pg, map mapref)
        {
            // Breitengrade
            for (int k = -900; k < 900; k += 10) // in 10tel Grad, Schleife ist -90 bis +90 Grad
            {
                Point pos = info.LLToXY(0, k / 10, mapref.center_long, mapref.center_lat, mapref.zoom);

                if (pos.Y > -(ysize / 2) && pos.Y < ysize / 2)
                {
                    if ((k % 100) == 0)
                        pg.DrawLine(mpyellow, 0, ysize / 2 + pos.Y, xsize, ysize / 2 + pos.Y);
                    else
                        if (mapref.zoom > 3)
                        pg.DrawLine(mpgray, 0, ysize / 2 + pos.Y, xsize, ysize / 2 + pos.Y);
                }
            }

            // Längengrade
            for (int k = -1800; k < 1800; k += 20) // in 10tel Grad, Schleife ist -180 bis +180 Grad
            {
                Point pos = info.LLToXY(k / 10, 0, mapref.center_long, mapref.center_lat, mapref.zoom);

                if (pos.X > -(xsize / 2) && pos.X < xsize / 2)
                {
                    if ((k % 200) == 0)
                        pg.DrawLine(mpyellow, xsize / 2 + pos.X, 0, xsize / 2 + pos.X, ysize);
                    else
                        if (mapref.zoom > 3)
                        pg.DrawLine(mpgray, xsize / 2 + pos.X, 0, xsize / 2 + pos.X, ysize);
                }
            }


            // Locator Names
            int latchar = 65;
            // A name is drawn below its line, inside the row that ends there, so the line at -80
            // names row 'A' (-90 to -80).
            for (int breit = -80; breit < 90; breit += 10)
            {
                // Columns start at 'A' for -180° and advance one letter per 20°, giving 18 columns
                // A to R. Rows advance one letter per 10° from 'A'.
                int longchar = 65;
                for (int laeng = -180; laeng < 180; laeng += 20)
                {
                    Point pos = info.LLToXY(laeng, breit, mapref.center_long, mapref.center_lat, mapref.zoom);
                    if (pos.X > -(xsize / 2) && pos.X < xsize / 2 && pos.Y > -(ysize / 2) && pos.Y < ysize / 2)
                    {
                        string locname = ((char)longchar).ToString() + ((char)latchar).ToString();
                        // Font and brush are made per label and disposed at once. The text grows 3
                        // points per zoom step, e.g. zoom 2 gives 14 pt, in white at alpha 100 of
                        // 255.
                        using (Font f = new Font("Arial", 8 + mapref.zoom * 3))
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(100, Color.White)))
                            pg.DrawString(locname, f, b, xsize / 2 + pos.X, ysize / 2 + pos.Y);
                    }
                    longchar++;
                }
                latchar++;
            }
        }

        /// <summary>
        /// Each point gets a red line to the centre of the mapref.maplinecenter locator and an 8×8
        /// red dot (starsize 4 each side). The yellow reference dot is drawn after the loop, so it
        /// sits on top of every line.
        /// </summary>
        public void DrawStations(Graphics pg, map mapref)
        {
            List<dlatlon> points = mapref.getPoints();

            if (points != null)
            {
                MaidenheadLocator q1 = new MaidenheadLocator();
                MaidenheadLocator.LatLong ll1 = q1.LocatorToLatLong(mapref.maplinecenter);
                Point posref = info.LLToXY(ll1.Long, ll1.Lat, mapref.center_long, mapref.center_lat, mapref.zoom);  // Center

                int starsize = 4;
                foreach (dlatlon ip in points)                  // Mapping the stations to x/y
                {
                    double longitude = ip.ll.Long;
                    double latitude = ip.ll.Lat;

                    Point pos = info.LLToXY(longitude, latitude, mapref.center_long, mapref.center_lat, mapref.zoom);

                    // verbindungslinie
                    using (Pen p = new Pen(Color.Red))
                        pg.DrawLine(p, xsize / 2 + pos.X, ysize / 2 + pos.Y, xsize / 2 + posref.X, ysize / 2 + posref.Y);

                    Rectangle rect = new Rectangle(xsize / 2 + pos.X - starsize, ysize / 2 + pos.Y - starsize, 2 * starsize, 2 * starsize);
                    using (SolidBrush b = new SolidBrush(Color.Red))
                        pg.FillEllipse(b, rect);
                }

                Rectangle rect2 = new Rectangle(xsize / 2 + posref.X - starsize, ysize / 2 + posref.Y - starsize, 2 * starsize, 2 * starsize);
                using (SolidBrush b = new SolidBrush(Color.Yellow))
                    pg.FillEllipse(b, rect2);
            }
        }

        public void DrawFields(Graphics pg, map mapref)                  // Mapping the stations to x/y
        {
            List<dlatlon> points = mapref.getPoints();
            List<int> drawedfields = new List<int>();
            if (points != null)
            {
                foreach (dlatlon ip in points)
                {
                    double longitude = ip.ll.Long;
                    double latitude = ip.ll.Lat;

                    // Snaps to the field's south-west corner. Example: longitude 13.4 becomes
                    // 193.4, truncates to 180, then 0; latitude 52.5 becomes 142.5, then 140, then
                    // 50. That gives the field from 0°E/50°N to 20°E/60°N.
                    longitude += 180;
                    longitude = (int)(longitude / 20) * 20;
                    longitude -= 180;

                    latitude += 90;
                    latitude = (int)(latitude / 10) * 10;
                    latitude -= 90;

                    Point pos = info.LLToXY(longitude, latitude, mapref.center_long, mapref.center_lat, mapref.zoom);
                    // The fill below is inset one pixel inside the two corners, so the yellow grid
                    // lines stay visible.
                    Point pos2 = info.LLToXY(longitude + 20, latitude + 10, mapref.center_long, mapref.center_lat, mapref.zoom);

                    // Fields are keyed by their screen corner. Without info.multicolor each field
                    // is filled once. With it, every point fills again, so the 50% red builds up
                    // where stations share a field.
                    if (info.multicolor || drawedfields.Contains(pos.X + pos.Y * 10000) == false)
                    {
                        // Feld
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(128, Color.Red)))
                            pg.FillRectangle(b, xsize / 2 + pos.X + 1, ysize / 2 + pos2.Y + 1, (pos2.X - pos.X) - 1, (pos.Y - pos2.Y) - 1);
                        drawedfields.Add(pos.X + pos.Y * 10000);
                    }
                }
            }
        }


        public void DrawSquares(Graphics pg, map mapref)                  // Mapping the stations to x/y
        {
            List<dlatlon> points = mapref.getPoints();
            List<int> drawedfields = new List<int>();
            if (points != null)
            {
                foreach (dlatlon ip in points)
                {
                    double longitude = ip.ll.Long;
                    double latitude = ip.ll.Lat;

                    longitude += 180;
                    // The same snapping for 2°×1° squares: longitude 13.4 gives 192, then 12;
                    // latitude 52.5 gives 142, then 52, so the square runs 12–14°E, 52–53°N. These
                    // fills are not inset and cover the square's edges.
                    longitude = (int)(longitude / 2) * 2;
                    longitude -= 180;

                    latitude += 90;
                    latitude = (int)(latitude / 1);
                    latitude -= 90;

                    Point pos = info.LLToXY(longitude, latitude, mapref.center_long, mapref.center_lat, mapref.zoom);
                    Point pos2 = info.LLToXY(longitude + 2, latitude + 1, mapref.center_long, mapref.center_lat, mapref.zoom);

                    if (info.multicolor || drawedfields.Contains(pos.X + pos.Y * 10000) == false)
                    {
                        // Feld
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(128, Color.Red)))
                            pg.FillRectangle(b, xsize / 2 + pos.X, ysize / 2 + pos2.Y, (pos2.X - pos.X), (pos.Y - pos2.Y));
                        drawedfields.Add(pos.X + pos.Y * 10000);
                    }
                }
            }
        }
    }
}
