using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace wsprlinux
{
    public class mainwindow : Form
    {
        private IContainer components;
        doqueries dq;
        download_spots ds;
        ranking rk;
        QrzLookup qrz;

        public mainwindow()
        {
            InitializeComponent();
        }

        private void mainwindow_Load(object sender, EventArgs e)
        {
            if (info.use_mysql)
                MySqlSpotStore.createDatabase();
            SpotStore.firstlast();
            dq = new doqueries();
            ds = new download_spots();
            rk = new ranking();
            qrz = new QrzLookup();
        }

        private void mainwindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            info.RunThread = false;
            dq.Stop();
            ds.Stop();
            rk.Stop();
            qrz.Stop();
            info.writeConfig();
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
            this.SuspendLayout();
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
