/*
 * Shows the shared bitmap info.large_wfbm in its own window and repaints it once a second from a
 * timer. Clicking the picture closes the window, and closing clears info.largeWFisopen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace wsprlinux
{
    public class bigspectrum : Form
    {
        private IContainer components;
        private Timer timer1;
        private PictureBox panel_bigspec;

        public bigspectrum()
        {
            InitializeComponent();
            Console.WriteLine(panel_bigspec.Width.ToString()+" "+panel_bigspec.Height.ToString());
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Invalidate only queues a repaint, and the Paint handler does the drawing, so the
            // view refreshes about every 1000 ms.
            panel_bigspec.Invalidate();
        }

        private void panel_bigspec_Paint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn until the shared bitmap exists.
            if (info.large_wfbm == null)
            {
                return;
            }
            // The image is drawn from the top-left corner, and any part beyond the 1000x500
            // picture box is clipped.
            e.Graphics.DrawImage(info.large_wfbm, 0, 0);
        }

        private void panel_bigspec_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void bigspectrum_FormClosed(object sender, FormClosedEventArgs e)
        {
            info.largeWFisopen = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.timer1 = new Timer(this.components);
            this.panel_bigspec = new PictureBox();
            ((ISupportInitialize)this.panel_bigspec).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // panel_bigspec
            // 
            this.panel_bigspec.Location = new Point(8, 6);
            this.panel_bigspec.Name = "panel_bigspec";
            this.panel_bigspec.Size = new Size(1000, 500);
            this.panel_bigspec.TabIndex = 0;
            this.panel_bigspec.TabStop = false;
            this.panel_bigspec.Click += new EventHandler(this.panel_bigspec_Click);
            this.panel_bigspec.Paint += new PaintEventHandler(this.panel_bigspec_Paint);
            // 
            // bigspectrum
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1015, 514);
            this.Controls.Add(this.panel_bigspec);
            this.Name = "bigspectrum";
            this.Text = "Large Waterfall";
            this.FormClosed += new FormClosedEventHandler(this.bigspectrum_FormClosed);
            ((ISupportInitialize)this.panel_bigspec).EndInit();
            this.ResumeLayout(false);
        }
    }
}
