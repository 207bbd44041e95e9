/*
 * Checks MaidenheadLocator's conversions between locators and coordinates at 6, 8 and 10
 * characters, and its distance and azimuth between two locators.
 */
using Xunit;

namespace wsprlinux.Tests
{
    public class LocatorTests
    {
        MaidenheadLocator ml = new MaidenheadLocator();

        [Fact]
        public void LocatorsOfSixEightAndTenCharactersGoToLatLongAndBack()
        {
            // Lowercase input is accepted and the result is the middle of the subsquare. J and 3
            // give 0 + 6 = 6° east, and K adds 10·5′ plus half a 5′ step, giving 6.875. O and 1
            // give 51°, and M adds 30′ + 1.25′, giving 51.521.
            MaidenheadLocator.LatLong ll = ml.LocatorToLatLong("jo31km");
            Assert.Equal(6.875, ll.Long, 3);
            Assert.Equal(51.521, ll.Lat, 3);
            Assert.Equal("51.521N 6.875E", ll.ToString());
            Assert.Equal("JO31KM", ml.LatLongToLocator(ll));
            Assert.Equal("JO31KM55", ml.LatLongToLocator(ml.LocatorToLatLong("JO31KM55"), 1));
            Assert.Equal("JO31KM55AX", ml.LatLongToLocator(ml.LocatorToLatLong("JO31KM55AX"), 2));
        }

        [Fact]
        public void DistanceAndAzimuthBetweenLocators()
        {
            // About 485, which matches the 484 km in the archive spots between the same two
            // locators. The two azimuths are roughly opposite.
            Assert.InRange(ml.Distance("JO31KM", "IO91WM"), 480, 490);
            Assert.InRange(ml.Azimuth("JO31KM", "IO91WM"), 265, 280);
            Assert.InRange(ml.Azimuth("IO91WM", "JO31KM"), 80, 95);
            // ZZ99 lies outside the fields A–R, and Distance gives 0 for it instead of throwing.
            Assert.Equal(0, ml.Distance("JO31KM", "ZZ99"));
        }
    }
}
