/*
 * Converts Maidenhead locators to and from latitude/longitude in degrees, and finds the
 * great-circle distance in km and the bearing in degrees between two points. LocatorToLatLong
 * decodes 6, 8 or 10 characters to the centre of the named cell and returns (0,0) for anything
 * else, which the string overload of Distance treats as no result. LatLongToLocator works the
 * other way, taking off the field, square, subsquare and optional finer pairs one step at a time.
 * Distance and Azimuth both get the central angle from the spherical law of cosines. The class
 * keeps no state between calls.
 */
using System;
using System.Text.RegularExpressions;

namespace wsprlinux
{
    public class MaidenheadLocator
    {
        //-----------------------------------------------
        // Convert QTH Locator (e.g. JO31KM) to lat/long
        // Locators in Ham Radio for exact locations
        // Format: nC nL mC mL eC eL
        // nC = char "A"-"R", nL = "A"-"R"; nC for 20 degree intervals
        // mC = char "0"-"9", mL = "0"-"9"; mC for 2  degree intervals
        // eC = char "A"-"X", eL = "A"-"X"; eC for 5/60  degree intervals
        //        nC        mC    eC
        // LONG = (nC-65) * 20 + ( mC - 48) * 2 + ((eC - 65)+0.5) / 60 * 5 - 180
        //        nL        mL    eL
        // LAT  = (nL-65) * 10 + ( mL - 48)     + ((eL - 65)+0.5) / 60 * 2.5 - 90
        //-----------------------------------------------



        public struct LatLong : IComparable
        {
            /// <summary>
            /// Latitude in degrees with north positive, as produced by LocatorToLatLong.
            /// </summary>
            public double Lat;
            /// <summary>
            /// Longitude in degrees with east positive.
            /// </summary>
            public double Long;
            public override string ToString()
            {
                // The "#.###" pattern keeps up to three decimals and drops trailing zeros and a
                // leading zero, so 0.5 prints as ".5"; the letter is chosen from the sign, and a
                // negative number still shows its minus sign.
                return Lat.ToString("#.###") + (Lat >= 0 ? "N" : "S") + " " +
                       Long.ToString("#.###") + (Long >= 0 ? "E" : "W");
            }
            //------------------
            public int CompareTo(object to)
            {
                // Serves only as an equality test: it returns 0 when both fields match exactly and
                // -1 otherwise, also for objects of another type, so it never reports an order.
                if (to is LatLong)
                {
                    if (Lat == ((LatLong)to).Lat && Long == ((LatLong)to).Long)   
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    return -1;
                }
            }

        };


        /// <summary>
        /// Decodes by character arithmetic: a letter minus 65 ('A') or a digit minus 48 ('0') gives
        /// a zero-based index. Each index is scaled by its cell size, 20°, 2° and 5′ in longitude
        /// and 10°, 1° and 2.5′ in latitude, and the sums are then shifted by -180 and -90.
        /// </summary>
        public LatLong LocatorToLatLong(string locator)
        {
            // Trimming and upper-casing let input such as " jo31km " match the patterns; a null
            // locator throws here.
            locator = locator.Trim().ToUpper();
            // QRA Matches for 6 letter locator
            if (Regex.IsMatch(locator, "^[A-R]{2}[0-9]{2}[A-X]{2}$"))
            {
                // For six characters, adding 0.5 to the subsquare index gives the centre of the
                // subsquare. For JO31KM: Long = 9*20 + 3*2 + 10.5/12 - 180 = 6.875 and Lat = 14*10
                // + 1 + 12.5/24 - 90 ≈ 51.521.
                return new LatLong
                {
                    Long = (locator[0] - 65) * 20 + (locator[2] - 48) * 2 + ((locator[4] - 65) + 0.5) / 12 - 180.0,
                    Lat = (locator[1] - 65) * 10 + (locator[3] - 48) + ((locator[5] - 65) + 0.5) / 24 - 90.0
                };
            }
            else if (Regex.IsMatch(locator, "^[A-R]{2}[0-9]{2}[A-X]{2}[0-9]{2}$"))
            {
                // For eight characters, the subsquare counts from its corner (+0.0). The digit
                // pair splits it into tenths of 1/120° in longitude and 1/240° in latitude, and
                // +0.5 puts the point at the centre of that tenth.
                return new LatLong
                {
                    Long = (locator[0] - 65) * 20 + (locator[2] - 48) * 2
                        + ((locator[4] - 65) + 0.0) / 12 + ((locator[6] - 48) + 0.5) / 120 - 180.0,
                    Lat = (locator[1] - 65) * 10 + (locator[3] - 48)
                        + ((locator[5] - 65) + 0.0) / 24 + ((locator[7] - 48) + 0.5) / 240 - 90.0
                };
            }
            else if (Regex.IsMatch(locator, "^[A-R]{2}[0-9]{2}[A-X]{2}[0-9]{2}[A-X]{2}$"))
            {
                // For ten characters, the last letter pair divides each tenth into 24, giving
                // cells of 1/2880° by 1/5760°; only this last step gets the +0.5 centring.
                return new LatLong
                {
                    Long = (locator[0] - 65) * 20 + (locator[2] - 48) * 2
                        + ((locator[4] - 65) + 0.0) / 12 + ((locator[6] - 48) + 0.0) / 120
                        + ((locator[8] - 65) + 0.5) / 120 / 24 - 180.0,
                    Lat = (locator[1] - 65) * 10 + (locator[3] - 48)
                        + ((locator[5] - 65) + 0.0) / 24 + ((locator[7] - 48) + 0.0) / 240
                        + ((locator[9] - 65) + 0.5) / 240 / 24 - 90.0
                };
            }
            else
            {
                // Any other length or character gives (0,0). A recognised locator never decodes to
                // exactly 0 in either coordinate, because the half-cell offset always leaves a
                // fractional part, so (0,0) can mark a failed decode.
                return new LatLong
                {
                    Lat = 0.0,
                    Long = 0.0
                };
            }
        }
        /// <summary>
        /// Fills slat and slong with two decimals and returns true. A null locator throws inside
        /// LocatorToLatLong and yields "0", "0" and false; an unrecognised locator does not throw,
        /// so it still returns true with "0.00".
        /// </summary>
        public bool locatorToLatLongStrings(string locator, ref string slat, ref string slong)
        {
            try
            {
                LatLong P = LocatorToLatLong(locator);
                slat = P.Lat.ToString("0.00");
                slong = P.Long.ToString("0.00");
                // Cultures with a decimal comma would format 51,52; the replacement gives a
                // decimal point whatever the culture.
                slat = slat.Replace(',', '.');
                slong = slong.Replace(',', '.');
                return true;
            }
            catch
            {
                slat = "0";
                slong = "0";
            }
            return false;
        }

        /// <summary>
        /// Rewrites decimal degrees as degrees plus minutes/100: if info.MyToDouble reads the text
        /// as its number, 51.5 becomes 51.3 (51° 30′) and -6.5 becomes -6.3. Any exception returns
        /// a single space, for example text with no '.' or ',', where Substring gets length -1.
        /// </summary>
        public string ToGradMin(string s)
        {
            string ret = " ";
            try
            {
                char[] ch = { '.', ',' };

                double grad = info.MyToDouble(s.Substring(0, s.IndexOfAny(ch)));
                // min first holds the whole value in minutes; subtracting grad*60 leaves only the
                // minutes past the whole degree.
                double min = info.MyToDouble(s) * 60;
                min = min - grad * 60;
                // Minutes are packed after the decimal point, so 30′ shows as .3 and 5′ as .05.
                ret = (grad + (min / 100)).ToString();
                ret = ret.Replace(',', '.');
            }
            catch
            {
            }
            return ret;
        }

        //-----------------------------------------------
        // Convert lat/long to QTH Locator (e.g. JO31KM)

        public string LatLongToLocator(LatLong ll)
        {
            // The overloads without Ext produce the six-character form.
            return LatLongToLocator(ll.Lat, ll.Long, 0);
        }
        public string LatLongToLocator(LatLong ll, int Ext)
        {
            return LatLongToLocator(ll.Lat, ll.Long, Ext);
        }
        public string LatLongToLocator(double Lat, double Long)
        {
            return LatLongToLocator(Lat, Long, 0);
        }
        //-----------------------------------------------
        // Convert lat/long to QTH Locator (e.g. JO31TN23)
        // Extended for 8 and 10 digit qth locator precision
        public string LatLongToLocator(double Lat, double Long, int Ext)
        {
            // Encodes by shifting latitude to 0..180 and longitude to 0..360. It then repeatedly
            // takes a floor for the next character and keeps only the remainder within that cell.
            // Ext 0 gives 6 characters, 1 adds the digit pair for 8, and 2 or more adds the final
            // letter pair for 10.
            string RetVal = "";
            Lat += 90;
            Long += 180;

            // add more digits
            RetVal += (char)(65 + Math.Floor(Long / 20));
            // For 51.52N 6.875E: longitude 186.875/20 floors to 9 ('J') and latitude 141.52/10
            // floors to 14 ('O').
            RetVal += (char)(65 + Math.Floor(Lat / 10));
            // reduce Long/Lat to fraction
            // 0<=Long/Lat/20<=1
            Long = Math.IEEERemainder(Long, 20);
            // Math.IEEERemainder rounds the quotient to the nearest integer, so the result can be
            // negative: 195 against 20 gives -5, and adding 20 restores 15. Each later reduction
            // repeats this correction.
            if (Long < 0) Long += 20;
            Lat = Math.IEEERemainder(Lat, 10);
            if (Lat < 0) Lat += 10;

            // 5,5 QTH digits
            RetVal += (char)(48 + Math.Floor(Long / 2));
            // Continuing the example, 6.875/2 floors to 3 and 1.52 floors to 1, giving '3' and
            // '1'.
            RetVal += (char)(48 + Math.Floor(Lat / 1));

            // reduce Long/Lat to fractions
            // 0<=Long/Lat/2<=1
            Long = Math.IEEERemainder(Long, 2);
            if (Long < 0) Long += 2;
            Lat = Math.IEEERemainder(Lat, 1);
            if (Lat < 0) Lat++;

            // 5,5 QTH
            RetVal += (char)(65 + Math.Floor(Long * 12));
            // The remaining 0.875° of longitude × 12 floors to 10 ('K') and 0.52° of latitude × 24
            // floors to 12 ('M'), which completes JO31KM.
            RetVal += (char)(65 + Math.Floor(Lat * 24));
            // reduce Long/Lat to fractions
            Long = Math.IEEERemainder(Long, (1.0 / 12.0));
            if (Long < 0) Long += (1.0 / 12.0);
            Lat = Math.IEEERemainder(Lat, (1.0 / 24.0));
            if (Lat < 0) Lat += (1.0 / 24.0);


            // 8 digit QTH locators supported
            if (Ext >= 1)
            {
                // digits QTH locator
                RetVal += (char)(48 + Math.Floor(Long * 120));
                // Each subsquare (1/12° by 1/24°) splits into ten, so multiplying by 120 and 240
                // yields a digit 0..9.
                RetVal += (char)(48 + Math.Floor(Lat * 240));
                // reduce Long/Lat to fractions
                Long = Math.IEEERemainder(Long, (1.0 / 120.0));
                if (Long < 0) Long += (1.0 / 120.0);
                Lat = Math.IEEERemainder(Lat, (1.0 / 240.0));
                if (Lat < 0) Lat += (1.0 / 240.0);
            }

            // 10 digit QTH locators supported
            if (Ext >= 2)
            {
                // digits QTH locator
                RetVal += (char)(65 + Math.Floor(Long * 120 * 24));
                // Each tenth splits into 24 letter steps, hence the extra factor of 24.
                RetVal += (char)(65 + Math.Floor(Lat * 240 * 24));
                // reduce Long/Lat to fractions
                Long = Math.IEEERemainder(Long, (1.0 / 120.0 / 24.0));
                if (Long < 0) Long += (1.0 / 120.0 / 24.0);
                Lat = Math.IEEERemainder(Lat, (1.0 / 240.0 / 24.0));
                if (Lat < 0) Lat += (1.0 / 240.0 / 24.0);
            }
            return RetVal;
        }

        //-----------------------------------------------
        // Convert radians to degrees
        public double RadToDeg(double rad)
        {
            return rad / System.Math.PI * 180;
        }
        //-----------------------------------------------
        // Convert degrees to radians
        public double DegToRad(double deg)
        {
            return deg / 180 * System.Math.PI;
        }

        //-----------------------------------------------
        // Calculate the distance in km between two coordinates
        public double Distance(string A, string B)
        {
            // A locator that fails to decode arrives as (0,0); either one makes the result 0
            // rather than a distance to that point.
            LatLong a = LocatorToLatLong(A);
            LatLong b = LocatorToLatLong(B);

            if (a.Lat == 0 && a.Long == 0)
                return 0;

            if (b.Lat == 0 && b.Long == 0)
                return 0;

            return Distance(a, b);
        }
        public double Distance(double lat1, double long1, double lat2, double long2)
        {
            LatLong A, B;
            A.Lat = lat1;
            A.Long = long1;
            B.Lat = lat2;
            B.Long = long2;
            return Distance(A, B);
        }
        /// <summary>
        /// Returns kilometres on a sphere of radius 6367 km; exactly equal points return 0 at once.
        /// </summary>
        public double Distance(LatLong A, LatLong B)
        {
            // Same location?
            if (A.CompareTo(B) == 0)
                return 0;

            // Convert coordinates to rad
            double lat1 = DegToRad(A.Lat);
            double long1 = DegToRad(A.Long);
            double lat2 = DegToRad(B.Lat);
            double long2 = DegToRad(B.Long);

            // Calculate distance (great circle) in km
            double d = System.Math.Cos(long1 - long2) * System.Math.Cos(lat1) * System.Math.Cos(lat2) + System.Math.Sin(lat1) * System.Math.Sin(lat2);
            // d is the cosine of the central angle. Atan of the tangent only gives 0..π/2, so an
            // obtuse angle, where d is negative, is recovered as π minus it. At d = 0 the division
            // gives +Infinity and Atan returns π/2: two equator points 90° apart come out 6367·π/2
            // ≈ 10001 km apart.
            double dist = System.Math.Atan(System.Math.Abs(System.Math.Sqrt(1 - d * d) / d));
            if (d < 0)
                dist = System.Math.PI - dist;
            return 6367 /* earth radius */ * dist;
        }


        /// <summary>
        /// Unlike Distance(string, string), this overload does not filter undecodable locators,
        /// which are then used as the point (0,0).
        /// </summary>
        public double Azimuth(string A, string B)
        {
            return Azimuth(LocatorToLatLong(A), LocatorToLatLong(B));
        }
        /// <summary>
        /// Returns the initial bearing from A to B in degrees: 0 is north, values grow clockwise
        /// and stay below 360. Equal points give 0.
        /// </summary>
        public double Azimuth(LatLong A, LatLong B)
        {
            // Same location?
            if (A.CompareTo(B) == 0)
                return 0;

            // Convert coordinates to rad
            double lat1 = DegToRad(A.Lat);
            double long1 = DegToRad(A.Long);
            double lat2 = DegToRad(B.Lat);
            double long2 = DegToRad(B.Long);

            // Great Circle Distance:
            double d = System.Math.Cos(long1 - long2) * System.Math.Cos(lat1) * System.Math.Cos(lat2) + System.Math.Sin(lat1) * System.Math.Sin(lat2);
            double dist = System.Math.Atan(System.Math.Abs(System.Math.Sqrt(1 - d * d) / d));
            if (d < 0)
                dist = System.Math.PI - dist;

            // Azimuth
            double a1 = System.Math.Sin(long2 - long1) * System.Math.Cos(lat2) * System.Math.Cos(lat1);
            // With d reused here, a1/d equals the tangent of the bearing: a1 has the sign of the
            // east component of the direction to B and d has the sign of the north component.
            d = System.Math.Sin(lat2) - System.Math.Sin(lat1) * System.Math.Cos(dist);
            // Atan of the absolute ratio gives 0..π/2. A negative north part turns this into π
            // minus that, a negative east part mirrors it to the west, and adding 2π moves
            // negatives into 0..2π. From (0,0) to (0,10), d is 0 and a1 is positive, so azi is
            // π/2, which is 90°.
            double azi = System.Math.Atan(System.Math.Abs(a1 / d));
            if (d < 0)
                azi = System.Math.PI - azi;
            if (a1 < 0)
                azi = -azi;
            if (azi < 0)
                azi += 2 * System.Math.PI;

            return RadToDeg(azi);
        }

    }
}
