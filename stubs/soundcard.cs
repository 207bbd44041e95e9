// Stand-in for the receiver's sound card (a device, not rebuilt here): it hands the program one
// line of spectrum levels at a time, noise with a few slowly drifting signals, for the waterfall.
using System;

namespace wsprlinux
{
    public class soundcard
    {
        Random rnd = new Random();
        int linecount = 0;

        // one level 0..255 per frequency bin, lowest frequency first
        public byte[] getSpectrumLine(int width)
        {
            byte[] levels = new byte[width];
            for (int i = 0; i < width; i++)
                levels[i] = (byte)rnd.Next(0, 60);
            for (int s = 1; s < 6; s++)
            {
                int x = (s * width / 6 + (linecount / 20) % 7) % width;
                levels[x] = (byte)(150 + rnd.Next(0, 100));
            }
            linecount++;
            return levels;
        }
    }
}
