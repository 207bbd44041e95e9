/*
 * Drives mainwindow's private slot logic and the PTT script through reflection, using the static
 * hopinfo and info settings. Band indexes run 0 for 2200 m up to 12 for 6 m, so 5, 6 and 7 show as
 * 40, 30 and 20.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace wsprlinux.Tests
{
    public class BandTests : TestEnv
    {
        static string slot(mainwindow w)
        {
            // Starts the next slot through the private startSlot, then reads what lbl_slot shows
            // for it.
            w.GetType().GetMethod("startSlot", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);
            return ((Label)w.GetType().GetField("lbl_slot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(w)).Text;
        }

        [Fact]
        public void SlotsAlternateBetweenTheChosenRxAndTxBands()
        {
            // Clears both band lines, the pending bands and the private lastband, so the cycle
            // starts the same way whatever earlier tests left behind.
            hopinfo.clearLine(0);
            hopinfo.clearLine(1);
            hopinfo.nextband = hopinfo.nexttxband = -1;
            typeof(hopinfo).GetField("lastband", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            hopinfo.setclrBand(5, true, true);
            hopinfo.setclrBand(7, true, true);
            hopinfo.setclrBand(6, true, false);
            info.txmode = 0;
            mainwindow w = new mainwindow();

            Assert.Equal("TX 30", slot(w));
            Assert.Equal("RX 40", slot(w));
            Assert.Equal("TX 30", slot(w));
            Assert.Equal("RX 20", slot(w));
            // a forced RX band is taken once, at the next RX slot
            hopinfo.setNextActiveBand(12, 0);
            Assert.Equal("TX 30", slot(w));
            Assert.Equal("RX 6", slot(w));
            Assert.Equal("TX 30", slot(w));
            Assert.Equal("RX 40", slot(w));
            // only TX chosen: TX every slot
            hopinfo.clearLine(0);
            Assert.Equal("TX 30", slot(w));
            Assert.Equal("TX 30", slot(w));
            hopinfo.clearLine(1);
            Assert.Equal("no band", slot(w));
            w.Dispose();
        }

        [Fact]
        public void PttScriptIsRunWithTransmitOnAndOff()
        {
            string log = info.myFilePath("ptt.log");
            // The script appends its arguments to ptt.log, so the log records each call the
            // program makes to it.
            File.WriteAllText(info.myFilePath("ptt.sh"), "echo \"$@\" >> " + log + "\n");
            info.hopscript = "/bin/sh " + info.myFilePath("ptt.sh") + " -m 2";
            info.pttmode = 1;

            info.txmode = 0;
            PttControl.setPTT(true);
            Thread.Sleep(500);
            // With txmode 0 setPTT does not run the script at all.
            Assert.False(File.Exists(log));

            info.txmode = 2;
            PttControl.setPTT(true);
            Thread.Sleep(500);
            PttControl.setPTT(false);
            // The script can finish after setPTT returns, so the log is polled until both lines
            // are there. The program appends "T 1" or "T 0" after the -m 2 taken from hopscript.
            waitFor(() => File.Exists(log) && File.ReadAllLines(log).Length >= 2);
            Assert.Equal(new[] { "-m 2 T 1", "-m 2 T 0" }, File.ReadAllLines(log));
            info.txmode = 0;
        }
    }
}
