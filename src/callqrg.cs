using System;

namespace wsprlinux
{
    class callqrg        // holds the last QRG of a callsign
    {
        public string call;
        public int qrgHz;
        public string dBm;

        public callqrg(string c, string q, string dbm)    // QRG coming as Text "7.123456"
        {
            call = c;
            // Text is in MHz; "7.123456" becomes 7,123,456 Hz, rounded so that an error in the
            // double cannot lose 1 Hz.
            double MHz = info.MyToDouble(q);
            MHz = MHz * 1000000d;        // Hz
            qrgHz = (int)Math.Round(MHz);
            dBm = dbm;
        }

    }
}
