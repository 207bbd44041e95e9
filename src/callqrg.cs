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
            // Text is in MHz; "7.123456" becomes 7,123,456 Hz. The cast truncates, so a rounding
            // error in the double can lose 1 Hz.
            double MHz = info.MyToDouble(q);
            MHz = MHz * 1000000d;        // Hz
            qrgHz = (int)MHz;
            dBm = dbm;
        }

    }
}
