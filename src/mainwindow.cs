/*
 * Builds the form and every control in code, copies the settings from info into the controls, and
 * creates the worker objects in Load. A half-second timer polls info's flags and the workers'
 * fields and copies their results into the controls. The same timer starts a 2-minute slot on each
 * new even UTC minute and drops PTT 110 seconds after a TX start. A one-second timer scrolls the
 * waterfall bitmap. The handlers write control values back to info and raise request flags. On
 * closing, the timers stop, PTT is released, the workers are stopped and the config is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace wsprlinux
{
    /// <summary>
    /// The main window: the settings the threads read, and what they computed. A timer reads their
    /// flags; the threads never touch a control.
    /// </summary>
    public class mainwindow : Form
    {
        /// <summary>
        /// Owns both timers, so Dispose frees them along with the form.
        /// </summary>
        private IContainer components;
        private Timer timer1;
        private TextBox tb_callsign, tb_friend1, tb_friend2, tb_friend3;
        private ComboBox cb_friend, cb_band, cb_rankmode, cb_ranktrack;
        private NumericUpDown nud_duration;
        private CheckBox chk_diffonly, chk_showdata, chk_rankuntilnow;
        private DateTimePicker dtp_from, dtp_to;
        private RadioButton rb_untilnow, rb_span;
        private Label lbl_counting, lbl_figures;
        private PictureBox pb_station;
        private TabControl tabs;
        private ListBox lb_rx, lb_tx, lb_myRXcalls, lb_urRXcalls, lb_myTXcalls, lb_urTXcalls;
        private ListBox lb_myRXqthlocs, lb_urRXqthlocs, lb_myTXqthlocs, lb_urTXqthlocs, lb_ranklist;
        private TextBox tb_history, tb_rank;
        private Button btn_loadrank;
        private myStatusStrip statusStrip1;
        private ToolStripStatusLabel sl_diag, sl_db, sl_2way;
        private Timer timer_wf;
        private TextBox tb_locator;
        private DoubleBufferedPanel pn_map;
        private ComboBox cb_mapmode;
        private CheckBox chk_multicolor, chk_sendpic;
        private Button btn_zoomin, btn_zoomout, btn_getfriendwf, btn_clearrx, btn_cleartx;
        private PictureBox pb_wf, pb_friendwf;
        private Label lbl_slot;
        /// <summary>
        /// Index k is the band index. Each box also carries k in its Tag, which band_CheckedChanged
        /// reads.
        /// </summary>
        private CheckBox[] chk_rx = new CheckBox[17], chk_tx = new CheckBox[17];

        /// <summary>
        /// Bound as the DataSource of lb_rx and lb_tx. showFigures refills them.
        /// </summary>
        kmBindingList<string> rxlines = new kmBindingList<string>();
        kmBindingList<string> txlines = new kmBindingList<string>();
        // the ranking bands in the order of ranking.DiffRank
        string[] ranktracks = { "2200/630", "160", "80", "60", "40", "30", "20", "17", "15", "12", "10", "6", "4", "2", "70", "23", "ALL" };
        int slot = 0;   // 0 until now, 1 span
        map mymap = new map();
        soundcard sc = new soundcard();
        int wfseconds = 0;
        /// <summary>
        /// If the program starts on an even minute, that minute equals slotminute and is skipped. A
        /// start at 12:04:30 gives a first slot at 12:06.
        /// </summary>
        int slotminute = DateTime.UtcNow.Minute;    // the minute the last slot started at; the first waits for an even minute
        bool slottx = false;    // the last slot was a TX slot
        /// <summary>
        /// DateTime.MaxValue means no PTT release is pending.
        /// </summary>
        DateTime pttoff = DateTime.MaxValue;

        /// <summary>
        /// These are created in Load, not in the constructor. The timers are enabled only after
        /// that, because timer1_Tick dereferences dq, rk and qrz.
        /// </summary>
        doqueries dq;
        download_spots ds;
        ranking rk;
        QrzLookup qrz;
        send_waterfall sw;

        public mainwindow()
        {
            // The controls exist and their handlers are wired only after this call. Every
            // assignment below can therefore fire a handler that writes values back into info.
            InitializeComponent();
            // each handler reads all of its controls, so they are set in this order
            nud_duration.Value = info.duration;
            cb_band.Items.Add("ALL");
            cb_band.Items.AddRange(info.bands);
            cb_band.SelectedItem = info.spotband;
            tb_callsign.Text = info.callsign;
            tb_friend1.Text = info.friendcallsign1;
            tb_friend2.Text = info.friendcallsign2;
            tb_friend3.Text = info.friendcallsign3;
            fillFriends();
            // The dates are copied into locals first. Setting dtp_from fires span_Changed, which
            // stores both pickers into info, so info.todate would take dtp_to's old value before
            // dtp_to is set.
            DateTime from = info.fromdate, to = info.todate;
            dtp_from.Value = from;
            dtp_to.Value = to;
            cb_rankmode.SelectedItem = info.rankmode;
            cb_ranktrack.SelectedIndex = info.ranktrack;
            lb_rx.DataSource = rxlines;
            lb_tx.DataSource = txlines;
            tb_locator.Text = info.mylocator;
            // Reads info.mylocator, which matches the text just put into tb_locator.
            setMapCenter();
            cb_mapmode.SelectedIndex = 0;
            showBands();
            // A 1000 × 500 black bitmap that timer_wf_Tick scrolls down one row each second.
            info.large_wfbm = new Bitmap(1000, 500);
            using (Graphics g = Graphics.FromImage(info.large_wfbm))
                g.Clear(Color.Black);
            pb_wf.Image = info.large_wfbm;
        }

        private void mainwindow_Load(object sender, EventArgs e)
        {
            // A MySQL database is created only when that option is set. firstlast then fills the
            // database time range shown in the status bar.
            if (info.use_mysql)
                MySqlSpotStore.createDatabase();
            SpotStore.firstlast();
            dq = new doqueries();
            ds = new download_spots();
            rk = new ranking();
            qrz = new QrzLookup();
            sw = new send_waterfall();
            // PttControl is opened only when pttmode is 0.
            if (info.pttmode == 0)
                PttControl.Open();
            timer1.Enabled = true;
            timer_wf.Enabled = true;
        }

        private void mainwindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timers stop first so no tick touches a worker that is shutting down. PTT is
            // switched off before the port closes. RunThread is cleared before each worker is
            // stopped, and the config is written last.
            timer1.Enabled = false;
            timer_wf.Enabled = false;
            PttControl.setPTT(false);
            PttControl.Close();
            info.RunThread = false;
            dq.Stop();
            ds.Stop();
            rk.Stop();
            qrz.Stop();
            sw.Stop();
            info.writeConfig();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (info.newdata)
            {
                // The flag is cleared before the redraw. A flag the workers set while the figures
                // are being shown is then picked up on the next tick.
                info.newdata = false;
                showFigures();
            }
            string hist = historyText();
            // The box is rewritten, and its scroll position reset, only when the text actually
            // changed, not every half second.
            if (tb_history.Text != hist)
                tb_history.Text = hist;
            lbl_counting.Text = (dq.status_untilnow() || dq.status_timespan()) ? "counting ..." : "";
            if (rk.ranktextready)
            {
                // Cleared before the text is copied, the same way as newdata.
                rk.ranktextready = false;
                tb_rank.Text = rk.ranktext;
                showRankList();
            }
            if (qrz.newpic)
                pb_station.Image = qrz.getPic();
            // nopic clears the picture once and then resets itself.
            if (qrz.nopic)
            {
                qrz.nopic = false;
                pb_station.Image = null;
            }
            // The queue is drained on every tick. Only the last message stays visible in the
            // label.
            while (info.diagqueue.Count() > 0)
                sl_diag.Text = info.diagqueue.Get();
            sl_db.Text = "DB: " + info.datum(info.db_firsttime) + " - " + info.datum(info.db_lasttime);
            sl_2way.Text = "2-way: " + info.my2wayanz + " / " + info.ur2wayanz;
            if (info.spotsqthloc_ready)
            {
                info.spotsqthloc_ready = false;
                pn_map.Invalidate();
            }
            DateTime now = DateTime.UtcNow;
            // With the 500 ms timer this fires within the first half second of an even minute such
            // as 12:06. It fires only once, because slotminute then holds 6.
            if (now.Minute % 2 == 0 && now.Minute != slotminute)
            {
                slotminute = now.Minute;
                startSlot();
            }
            if (now >= pttoff)
            {
                // The deadline is reset first so the release happens only once.
                pttoff = DateTime.MaxValue;
                PttControl.setPTT(false);
            }
        }

        // a 2-minute slot: TX when a TX band is chosen and the last slot was RX or no RX band is chosen
        private void startSlot()
        {
            // With both RX and TX bands chosen, slots alternate TX, RX, TX and so on. With only TX
            // bands every slot is TX, and with only RX bands every slot is RX.
            if (hopinfo.doTX() && (!slottx || !hopinfo.doRX()))
            {
                slottx = true;
                lbl_slot.Text = "TX " + hopinfo.bandname[hopinfo.getNextBand(true)];
                PttControl.setPTT(true);
                // PTT is released 110 seconds into the 120-second slot by the check in
                // timer1_Tick.
                pttoff = DateTime.UtcNow.AddSeconds(110);
            }
            else if (hopinfo.doRX())
            {
                slottx = false;
                lbl_slot.Text = "RX " + hopinfo.bandname[hopinfo.getNextBand(false)];
            }
            else
            {
                slottx = false;
                lbl_slot.Text = "no band";
            }
            // Copies hopinfo's rx and tx flags back into the band checkboxes.
            showBands();
        }

        // once a second a new spectrum line on top of the waterfall; saved for the upload every secondWFinterval s
        private void timer_wf_Tick(object sender, EventArgs e)
        {
            // The old image is copied one pixel lower, so the bottom row falls off and row 0 takes
            // the new line.
            Bitmap old = info.large_wfbm;
            Bitmap wf = new Bitmap(old.Width, old.Height);
            using (Graphics g = Graphics.FromImage(wf))
                g.DrawImageUnscaled(old, 0, 1);
            byte[] levels = sc.getSpectrumLine(wf.Width);
            for (int x = 0; x < wf.Width; x++)
                wf.SetPixel(x, 0, Color.FromArgb(levels[x], levels[x], 255 - levels[x]));
            // The new bitmap is published and shown before the old one is disposed, so the
            // PictureBox never paints a disposed image.
            info.large_wfbm = wf;
            pb_wf.Image = wf;
            old.Dispose();
            // At the default of 60, a PNG is saved every 60 ticks to datapath/tmp/waterfall.sav.
            // tempbitmap tells the sending side that a file is ready.
            if (++wfseconds >= info.secondWFinterval)
            {
                wfseconds = 0;
                wf.Save(info.myFilePath("/tmp/waterfall.sav"), ImageFormat.Png);
                info.tempbitmap = true;
            }
            if (info.fpicavail)
            {
                info.fpicavail = false;
                // The bytes are read into memory first, so the bitmap does not keep friend.pic
                // open and the file can be replaced later.
                pb_friendwf.Image = new Bitmap(new MemoryStream(File.ReadAllBytes(info.myFilePath("/tmp/friend.pic"))));
            }
        }

        private void pb_wf_Click(object sender, EventArgs e)
        {
            // Only one large window is opened at a time while this flag is set. This code never
            // clears it.
            if (info.largeWFisopen)
                return;
            info.largeWFisopen = true;
            new bigspectrum().Show();
        }

        private void chk_sendpic_CheckedChanged(object sender, EventArgs e)
        {
            info.sendPic = chk_sendpic.Checked;
        }

        private void btn_getfriendwf_Click(object sender, EventArgs e)
        {
            info.getbitmap = true;
        }

        private void setMapCenter()
        {
            // Turns the locator into the map's center coordinates and the reference for map lines,
            // then repaints.
            MaidenheadLocator.LatLong ll = new MaidenheadLocator().LocatorToLatLong(info.mylocator);
            mymap.center_long = ll.Long;
            mymap.center_lat = ll.Lat;
            mymap.maplinecenter = info.mylocator;
            pn_map.Invalidate();
        }

        private void tb_locator_Leave(object sender, EventArgs e)
        {
            // Stored trimmed and upper-cased before the map is re-centered.
            info.mylocator = tb_locator.Text.Trim().ToUpper();
            setMapCenter();
        }

        private void pn_map_Paint(object sender, PaintEventArgs e)
        {
            // The grid is always drawn, then one layer. Index 1 draws fields and index 2 draws
            // squares. Index 0, or no selection, draws stations.
            grid g = new grid(pn_map.Width, pn_map.Height);
            g.DrawGrid(e.Graphics, mymap);
            if (cb_mapmode.SelectedIndex == 1)
                g.DrawFields(e.Graphics, mymap);
            else if (cb_mapmode.SelectedIndex == 2)
                g.DrawSquares(e.Graphics, mymap);
            else
                g.DrawStations(e.Graphics, mymap);
        }

        private void map_Changed(object sender, EventArgs e)
        {
            // One handler serves the combo box, both buttons and the checkbox. Only the two
            // buttons change the zoom, which stays between 1 and 10.
            if (sender == btn_zoomin && mymap.zoom < 10)
                mymap.zoom++;
            if (sender == btn_zoomout && mymap.zoom > 1)
                mymap.zoom--;
            info.multicolor = chk_multicolor.Checked;
            pn_map.Invalidate();
        }

        private void showBands()
        {
            for (int k = 0; k < 17; k++)
            {
                chk_rx[k].Checked = hopinfo.rx[k];
                chk_tx[k].Checked = hopinfo.tx[k];
            }
        }

        private void band_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            // Tag holds the band index, and the box text tells whether the RX or the TX row was
            // clicked.
            hopinfo.setclrBand((int)c.Tag, c.Checked, c.Text == "RX");
        }

        private void nextband_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            // 0 selects the RX row and 1 the TX row, as in clearband_Click.
            hopinfo.setNextActiveBand((int)b.Tag, b.Text == "next RX" ? 0 : 1);
            showBands();
        }

        private void clearband_Click(object sender, EventArgs e)
        {
            hopinfo.clearLine(sender == btn_clearrx ? 0 : 1);
            showBands();
        }

        // the figures, lists and side-by-side lines of the viewed slot
        private void showFigures()
        {
            // A header row, then one row per figure. Each row has a 12-character name and two
            // 10-character columns, own call first and friend second.
            string f = "".PadRight(12) + info.callsign.PadLeft(10) + info.friendcallsign.PadLeft(10) + "\n";
            f += figline("RX spots", info.myRXspots, info.urRXspots, slot);
            f += figline("TX spots", info.myTXspots, info.urTXspots, slot);
            f += figline("RX calls", info.myRXcallsNum, info.urRXcallsNum, slot);
            f += figline("TX calls", info.myTXcallsNum, info.urTXcallsNum, slot);
            f += figline("RX max km", info.myRXmaxdist, info.urRXmaxdist, slot);
            f += figline("TX max km", info.myTXmaxdist, info.urTXmaxdist, slot);
            lbl_figures.Text = f;
            fill(lb_myRXcalls, info.myRXcalls[slot]);
            fill(lb_urRXcalls, info.urRXcalls[slot]);
            fill(lb_myTXcalls, info.myTXcalls[slot]);
            fill(lb_urTXcalls, info.urTXcalls[slot]);
            fill(lb_myRXqthlocs, info.myRXqthlocs[slot]);
            fill(lb_urRXqthlocs, info.urRXqthlocs[slot]);
            fill(lb_myTXqthlocs, info.myTXqthlocs[slot]);
            fill(lb_urTXqthlocs, info.urTXqthlocs[slot]);
            rxlines.Clear();
            // A slot that no worker has filled yet is still null, and it shows as an empty list.
            rxlines.kmAdd(info.RXlist[slot] ?? new List<string>());
            txlines.Clear();
            txlines.kmAdd(info.TXlist[slot] ?? new List<string>());
        }

        static string figline(string name, int[] my, int[] ur, int idx)
        {
            return name.PadRight(12) + my[idx].ToString().PadLeft(10) + ur[idx].ToString().PadLeft(10) + "\n";
        }

        static void fill(ListBox lb, List<string> items)
        {
            // BeginUpdate suppresses a repaint per item. A null list leaves the box empty.
            lb.BeginUpdate();
            lb.Items.Clear();
            if (items != null)
                lb.Items.AddRange(items.ToArray());
            lb.EndUpdate();
        }

        // the history parts that are counted: this month, last 12 months, bands, years
        private string historyText()
        {
            // The row indexes are 2 for this month, 3 for the last 12 months, 10 for all bands, 11
            // + i for band i, and 30 + (year − 2008) for each year, so 2010 is 32. Only this month
            // adds a row with the friend's figures.
            string h = "".PadRight(16) + "RX spots".PadLeft(10) + "TX spots".PadLeft(10) + "RX calls".PadLeft(10) + "TX calls".PadLeft(10) + "TX max km".PadLeft(10) + "\r\n";
            if (info.spotsactmonth_ready)
                h += histline("this month", 2) + "friend's".PadRight(16) + info.urRXspots[2].ToString().PadLeft(10) + info.urTXspots[2].ToString().PadLeft(10)
                    + info.urRXcallsNum[2].ToString().PadLeft(10) + info.urTXcallsNum[2].ToString().PadLeft(10) + info.urTXmaxdist[2].ToString().PadLeft(10) + "\r\n";
            if (info.spotlast12month_ready)
                h += histline("last 12 months", 3);
            if (info.spotsbands_ready)
            {
                h += "\r\n" + histline("all bands", 10);
                for (int i = 0; i < info.bands.Length; i++)
                    h += histline(info.bands[i], 11 + i);
            }
            if (info.spotperyear_ready)
            {
                h += "\r\n";
                for (int y = 2008; y <= DateTime.UtcNow.Year; y++)
                    h += histline(y.ToString(), y - 2008 + 30);
            }
            // The waiting text stays until both the band and the year figures are ready.
            if (!info.spotsbands_ready || !info.spotperyear_ready)
                h += "\r\ncounting " + info.hist_waitinfo;
            return h;
        }

        static string histline(string name, int idx)
        {
            // Only the own-call arrays appear here. The friend's values are added in historyText.
            return name.PadRight(16) + info.myRXspots[idx].ToString().PadLeft(10) + info.myTXspots[idx].ToString().PadLeft(10)
                + info.myRXcallsNum[idx].ToString().PadLeft(10) + info.myTXcallsNum[idx].ToString().PadLeft(10) + info.myTXmaxdist[idx].ToString().PadLeft(10) + "\r\n";
        }

        private void showRankList()
        {
            // rank_Changed already fires in the constructor, when rk is still null. The list is
            // copied before it is shown.
            if (rk != null)
                fill(lb_ranklist, new List<string>(rk.rlists[info.ranktrack]));
        }

        private void fillFriends()
        {
            // The friend is saved first because Items.Clear drops the selection. The selection
            // event that follows leaves info.friendcallsign alone, since untilnow_Changed checks
            // for null. Empty friend fields are skipped. A saved friend who is no longer in the
            // list leaves nothing selected.
            string friend = info.friendcallsign;
            cb_friend.Items.Clear();
            foreach (string f in new string[] { info.friendcallsign1, info.friendcallsign2, info.friendcallsign3 })
            {
                if (f.Length > 0)
                    cb_friend.Items.Add(f);
            }
            cb_friend.SelectedItem = friend;
        }

        private void calls_Leave(object sender, EventArgs e)
        {
            // Calls are stored trimmed and upper-cased. calc_untilnow asks for a new count.
            info.callsign = tb_callsign.Text.Trim().ToUpper();
            info.friendcallsign1 = tb_friend1.Text.Trim().ToUpper();
            info.friendcallsign2 = tb_friend2.Text.Trim().ToUpper();
            info.friendcallsign3 = tb_friend3.Text.Trim().ToUpper();
            fillFriends();
            info.calc_untilnow = true;
        }

        private void untilnow_Changed(object sender, EventArgs e)
        {
            // The null checks matter while the constructor sets the controls one by one, before
            // the combo boxes have a selection.
            if (cb_friend.SelectedItem != null)
                info.friendcallsign = cb_friend.SelectedItem.ToString();
            info.duration = (int)nud_duration.Value;
            if (cb_band.SelectedItem != null)
                info.spotband = cb_band.SelectedItem.ToString();
            info.diffonly = chk_diffonly.Checked;
            info.calc_untilnow = true;
        }

        private void span_Changed(object sender, EventArgs e)
        {
            // Both dates are stored on every change, and updateSpan asks for a new count.
            info.fromdate = dtp_from.Value;
            info.todate = dtp_to.Value;
            info.updateSpan = true;
        }

        private void view_Changed(object sender, EventArgs e)
        {
            // Wired only to rb_span. Checking either radio button changes rb_span, so the handler
            // runs for both.
            slot = rb_span.Checked ? 1 : 0;
            showFigures();
        }

        private void rank_Changed(object sender, EventArgs e)
        {
            if (cb_rankmode.SelectedItem != null)
                info.rankmode = cb_rankmode.SelectedItem.ToString();
            if (cb_ranktrack.SelectedIndex >= 0)
                info.ranktrack = cb_ranktrack.SelectedIndex;
            info.rankuntilnow = chk_rankuntilnow.Checked;
            // Asks for a new ranking difference and shows the stored list for the new choice at
            // once.
            info.loadrankdiff = true;
            showRankList();
        }

        private void btn_loadrank_Click(object sender, EventArgs e)
        {
            info.loadrank = true;
        }

        private void chk_showdata_CheckedChanged(object sender, EventArgs e)
        {
            info.showdata = chk_showdata.Checked;
        }

        private void calllist_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lb = (ListBox)sender;
            if (lb.SelectedItem != null && qrz != null)
                qrz.showCall(lb.SelectedItem.ToString().Split(' ')[0]);
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the timers, so they are disposed here with the form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // a control at x, y of w x h in parent
        static T place<T>(T c, Control parent, int x, int y, int w, int h) where T : Control
        {
            c.Location = new Point(x, y);
            c.Size = new Size(w, h);
            // Adding the control to parent.Controls makes the parent lay it out and dispose it.
            parent.Controls.Add(c);
            return c;
        }

        static Label label(Control parent, string text, int x, int y, int w)
        {
            // Every label is 22 pixels high, matching the title row that list leaves above each
            // ListBox.
            return place(new Label { Text = text, TextAlign = ContentAlignment.MiddleLeft }, parent, x, y, w, 22);
        }

        static ListBox list(Control parent, string title, int x, int y, int w, int h)
        {
            label(parent, title, x, y, w);
            // The title uses the top 22 pixels, so title and list together fill h. IntegralHeight
            // is off so the list keeps exactly that height.
            return place(new ListBox { Font = new Font(FontFamily.GenericMonospace, 9), IntegralHeight = false, HorizontalScrollbar = true }, parent, x, y + 22, w, h - 22);
        }

        /// <summary>
        /// Builds every control and wires every handler. The timers are only configured here, at
        /// 500 ms and 1000 ms, and Load enables them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // calls and settings
            // 
            label(this, "Call", 8, 8, 40);
            this.tb_callsign = place(new TextBox(), this, 50, 8, 90, 22);
            label(this, "Friends", 150, 8, 55);
            this.tb_friend1 = place(new TextBox(), this, 205, 8, 90, 22);
            this.tb_friend2 = place(new TextBox(), this, 300, 8, 90, 22);
            this.tb_friend3 = place(new TextBox(), this, 395, 8, 90, 22);
            this.tb_callsign.Leave += new EventHandler(this.calls_Leave);
            this.tb_friend1.Leave += new EventHandler(this.calls_Leave);
            this.tb_friend2.Leave += new EventHandler(this.calls_Leave);
            this.tb_friend3.Leave += new EventHandler(this.calls_Leave);
            label(this, "Compare", 495, 8, 65);
            this.cb_friend = place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, this, 560, 8, 100, 22);
            this.cb_friend.SelectedIndexChanged += new EventHandler(this.untilnow_Changed);
            label(this, "Hours", 670, 8, 45);
            this.nud_duration = place(new NumericUpDown { Minimum = 1, Maximum = 8760 }, this, 715, 8, 70, 22);
            this.nud_duration.ValueChanged += new EventHandler(this.untilnow_Changed);
            label(this, "Band", 795, 8, 40);
            this.cb_band = place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, this, 835, 8, 80, 22);
            this.cb_band.SelectedIndexChanged += new EventHandler(this.untilnow_Changed);
            this.chk_diffonly = place(new CheckBox { Text = "differences only" }, this, 925, 8, 130, 22);
            this.chk_diffonly.CheckedChanged += new EventHandler(this.untilnow_Changed);
            this.chk_showdata = place(new CheckBox { Text = "station picture" }, this, 1060, 8, 130, 22);
            this.chk_showdata.CheckedChanged += new EventHandler(this.chk_showdata_CheckedChanged);
            // 
            // span and view
            // 
            label(this, "From", 8, 38, 40);
            this.dtp_from = place(new DateTimePicker { Format = DateTimePickerFormat.Short }, this, 50, 38, 120, 22);
            label(this, "To", 180, 38, 25);
            this.dtp_to = place(new DateTimePicker { Format = DateTimePickerFormat.Short }, this, 205, 38, 120, 22);
            this.dtp_from.ValueChanged += new EventHandler(this.span_Changed);
            this.dtp_to.ValueChanged += new EventHandler(this.span_Changed);
            this.rb_untilnow = place(new RadioButton { Text = "until now", Checked = true }, this, 340, 38, 90, 22);
            this.rb_span = place(new RadioButton { Text = "span" }, this, 430, 38, 70, 22);
            this.rb_span.CheckedChanged += new EventHandler(this.view_Changed);
            this.lbl_counting = label(this, "", 510, 38, 120);
            label(this, "Locator", 640, 38, 60);
            this.tb_locator = place(new TextBox(), this, 700, 38, 90, 22);
            this.tb_locator.Leave += new EventHandler(this.tb_locator_Leave);
            this.lbl_slot = label(this, "", 800, 38, 120);
            // 
            // figures and station picture
            // 
            this.lbl_figures = place(new Label { Font = new Font(FontFamily.GenericMonospace, 9) }, this, 8, 70, 330, 130);
            this.pb_station = place(new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle }, this, 8, 210, 330, 250);
            // 
            // tabs
            // 
            this.tabs = place(new TabControl(), this, 345, 70, 850, 700);
            TabPage tp_spots = new TabPage("Spots");
            TabPage tp_calls = new TabPage("Calls");
            TabPage tp_locs = new TabPage("Locators");
            TabPage tp_hist = new TabPage("History");
            TabPage tp_rank = new TabPage("Ranking");
            TabPage tp_map = new TabPage("Map");
            TabPage tp_wf = new TabPage("Waterfall");
            TabPage tp_bands = new TabPage("Bands");
            this.tabs.TabPages.AddRange(new TabPage[] { tp_spots, tp_calls, tp_locs, tp_hist, tp_rank, tp_map, tp_wf, tp_bands });
            this.lb_rx = list(tp_spots, "RX", 4, 4, 830, 320);
            this.lb_tx = list(tp_spots, "TX", 4, 328, 830, 340);
            this.lb_myRXcalls = list(tp_calls, "my RX calls", 4, 4, 200, 660);
            this.lb_urRXcalls = list(tp_calls, "friend's RX calls", 212, 4, 200, 660);
            this.lb_myTXcalls = list(tp_calls, "my TX calls", 420, 4, 200, 660);
            this.lb_urTXcalls = list(tp_calls, "friend's TX calls", 628, 4, 200, 660);
            foreach (ListBox lb in new ListBox[] { lb_myRXcalls, lb_urRXcalls, lb_myTXcalls, lb_urTXcalls })
                lb.SelectedIndexChanged += new EventHandler(this.calllist_SelectedIndexChanged);
            this.lb_myRXqthlocs = list(tp_locs, "my RX locators", 4, 4, 200, 660);
            this.lb_urRXqthlocs = list(tp_locs, "friend's RX locators", 212, 4, 200, 660);
            this.lb_myTXqthlocs = list(tp_locs, "my TX locators", 420, 4, 200, 660);
            this.lb_urTXqthlocs = list(tp_locs, "friend's TX locators", 628, 4, 200, 660);
            this.tb_history = place(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9) }, tp_hist, 4, 4, 830, 660);
            this.cb_rankmode = place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, tp_rank, 4, 4, 80, 22);
            this.cb_rankmode.Items.AddRange(new object[] { "MY", "UR", "DIFF" });
            this.cb_ranktrack = place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, tp_rank, 90, 4, 90, 22);
            this.cb_ranktrack.Items.AddRange(this.ranktracks);
            this.chk_rankuntilnow = place(new CheckBox { Text = "until now" }, tp_rank, 190, 4, 90, 22);
            this.btn_loadrank = place(new Button { Text = "reload ranking" }, tp_rank, 290, 3, 120, 24);
            this.cb_rankmode.SelectedIndexChanged += new EventHandler(this.rank_Changed);
            this.cb_ranktrack.SelectedIndexChanged += new EventHandler(this.rank_Changed);
            this.chk_rankuntilnow.CheckedChanged += new EventHandler(this.rank_Changed);
            this.btn_loadrank.Click += new EventHandler(this.btn_loadrank_Click);
            this.tb_rank = place(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font(FontFamily.GenericMonospace, 9) }, tp_rank, 4, 34, 330, 630);
            this.lb_ranklist = place(new ListBox { Font = new Font(FontFamily.GenericMonospace, 9), IntegralHeight = false }, tp_rank, 340, 34, 494, 630);
            // 
            // map
            // 
            this.cb_mapmode = place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, tp_map, 4, 4, 100, 22);
            this.cb_mapmode.Items.AddRange(new object[] { "stations", "fields", "squares" });
            this.btn_zoomin = place(new Button { Text = "zoom +" }, tp_map, 110, 3, 70, 24);
            this.btn_zoomout = place(new Button { Text = "zoom -" }, tp_map, 185, 3, 70, 24);
            this.chk_multicolor = place(new CheckBox { Text = "multicolor" }, tp_map, 265, 4, 100, 22);
            this.cb_mapmode.SelectedIndexChanged += new EventHandler(this.map_Changed);
            this.btn_zoomin.Click += new EventHandler(this.map_Changed);
            this.btn_zoomout.Click += new EventHandler(this.map_Changed);
            this.chk_multicolor.CheckedChanged += new EventHandler(this.map_Changed);
            this.pn_map = place(new DoubleBufferedPanel { BackColor = Color.FromArgb(0, 0, 64) }, tp_map, 4, 32, 830, 632);
            this.pn_map.Paint += new PaintEventHandler(this.pn_map_Paint);
            // 
            // waterfall
            // 
            this.timer_wf = new Timer(this.components);
            this.timer_wf.Interval = 1000;
            this.timer_wf.Tick += new EventHandler(this.timer_wf_Tick);
            label(tp_wf, "own waterfall (click: large)", 4, 4, 500);
            this.pb_wf = place(new PictureBox { SizeMode = PictureBoxSizeMode.StretchImage }, tp_wf, 4, 28, 500, 250);
            this.pb_wf.Click += new EventHandler(this.pb_wf_Click);
            this.chk_sendpic = place(new CheckBox { Text = "send waterfall" }, tp_wf, 4, 290, 130, 22);
            this.chk_sendpic.CheckedChanged += new EventHandler(this.chk_sendpic_CheckedChanged);
            this.btn_getfriendwf = place(new Button { Text = "get friend's waterfall" }, tp_wf, 140, 289, 170, 24);
            this.btn_getfriendwf.Click += new EventHandler(this.btn_getfriendwf_Click);
            this.pb_friendwf = place(new PictureBox { SizeMode = PictureBoxSizeMode.StretchImage }, tp_wf, 4, 320, 500, 250);
            // 
            // bands
            // 
            this.btn_clearrx = place(new Button { Text = "clear RX" }, tp_bands, 60, 3, 80, 24);
            this.btn_cleartx = place(new Button { Text = "clear TX" }, tp_bands, 145, 3, 80, 24);
            this.btn_clearrx.Click += new EventHandler(this.clearband_Click);
            this.btn_cleartx.Click += new EventHandler(this.clearband_Click);
            for (int k = 0; k < 17; k++)
            {
                label(tp_bands, hopinfo.bandname[k], 8, 34 + k * 28, 50);
                this.chk_rx[k] = place(new CheckBox { Text = "RX", Tag = k }, tp_bands, 60, 34 + k * 28, 50, 22);
                this.chk_tx[k] = place(new CheckBox { Text = "TX", Tag = k }, tp_bands, 115, 34 + k * 28, 50, 22);
                this.chk_rx[k].CheckedChanged += new EventHandler(this.band_CheckedChanged);
                this.chk_tx[k].CheckedChanged += new EventHandler(this.band_CheckedChanged);
                place(new Button { Text = "next RX", Tag = k }, tp_bands, 170, 33 + k * 28, 80, 24).Click += new EventHandler(this.nextband_Click);
                place(new Button { Text = "next TX", Tag = k }, tp_bands, 255, 33 + k * 28, 80, 24).Click += new EventHandler(this.nextband_Click);
            }
            // 
            // statusStrip1
            // 
            this.statusStrip1 = new myStatusStrip();
            this.sl_diag = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            this.sl_db = new ToolStripStatusLabel();
            this.sl_2way = new ToolStripStatusLabel();
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.sl_diag, this.sl_db, this.sl_2way });
            this.Controls.Add(this.statusStrip1);
            // 
            // mainwindow
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1200, 800);
            this.Name = "mainwindow";
            this.Text = "wsprlinux";
            this.Load += new EventHandler(this.mainwindow_Load);
            this.FormClosing += new FormClosingEventHandler(this.mainwindow_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
