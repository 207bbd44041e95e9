using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("wsprlinux.Tests")]

namespace wsprlinux
{
    static class Program
    {
        /// <summary>
        /// The data folder may be given as the first argument; the config is read from there.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                info.datapath = args[0];
            info.readConfig();
            Application.EnableVisualStyles();
            Application.Run(new mainwindow());
        }
    }
}
