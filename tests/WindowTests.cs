/*
 * Opens the main window over the spots written by StatisticsTests and waits for its lists and
 * status line to fill. It then closes the window and checks that closing ended the threads and
 * saved the configuration.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace wsprlinux.Tests
{
    public class WindowTests : TestEnv
    {
        static T control<T>(Form f, string name)
        {
            // Controls are read by name from the form's non-public instance fields.
            return (T)f.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
        }

        [Fact]
        public void WindowListsTheCountedSpotsAndKeepsTheConfig()
        {
            DateTime now = DateTime.UtcNow;
            StatisticsTests.writeSpots(now);
            mainwindow w = new mainwindow();
            w.Show();
            ListBox rx = control<ListBox>(w, "lb_rx");
            waitFor(() => rx.Items.Count > 0);
            Assert.Equal(3, rx.Items.Count);
            Assert.Contains("RX spots             2         2", control<Label>(w, "lbl_figures").Text);
            Assert.Equal(2, control<ListBox>(w, "lb_myRXcalls").Items.Count);
            // The database time is filled in asynchronously, so the test waits for the status text
            // before comparing it with the oldest spot's minute.
            waitFor(() => control<ToolStripStatusLabel>(w, "sl_db").Text.StartsWith("DB: " + info.datum(info.db_firsttime)) && info.db_firsttime > 0);
            Assert.StartsWith("DB: " + now.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm"), control<ToolStripStatusLabel>(w, "sl_db").Text);

            w.Close();
            Assert.False(info.RunThread);
            // Clearing these values before readConfig shows that they come back from the saved
            // configuration.
            info.callsign = info.friendcallsign1 = "";
            info.readConfig();
            Assert.Equal("XX1AB", info.callsign);
            Assert.Equal("YY2CD", info.friendcallsign1);
        }
    }
}
