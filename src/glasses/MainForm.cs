/*
 * Main window that hosts an embedded browser on the configured portal page, with a menu item that
 * opens the firmware dialog. The mutex is created here and handed to that dialog.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace glasses {

    public partial class MainForm : Form {

        private MenuStrip menuStrip1;
        private ToolStripMenuItem firmwareMenuItem;
        private WebBrowser webBrowser1;
        private Mutex usbMutex = new Mutex();
        private FirmwareUpdate firmwareUpdate;

        public MainForm() {
            InitializeComponent();
            // Created once, so showing it again finds its worker as FirmwareUpdate_Shown expects.
            firmwareUpdate = new FirmwareUpdate(usbMutex);
            // Page script reaches the WebInterop object through window.external.
            webBrowser1.ObjectForScripting = new WebInterop();
            // A relative portalUrl resolves against the application folder, while an absolute URL
            // is used unchanged.
            webBrowser1.Url = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), ConfigurationManager.AppSettings["portalUrl"]);
        }

        private void InitializeComponent() {
            this.menuStrip1 = new MenuStrip();
            this.firmwareMenuItem = new ToolStripMenuItem();
            this.webBrowser1 = new WebBrowser();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // menuStrip1
            //
            this.menuStrip1.Items.Add(this.firmwareMenuItem);
            this.menuStrip1.Name = "menuStrip1";
            //
            // firmwareMenuItem
            //
            this.firmwareMenuItem.Name = "firmwareMenuItem";
            this.firmwareMenuItem.Text = "Firmware frissítés";
            this.firmwareMenuItem.Click += new EventHandler(this.firmwareMenuItem_Click);
            //
            // webBrowser1
            //
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Name = "webBrowser1";
            //
            // MainForm
            //
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "Szemüveg portál";
            this.menuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void firmwareMenuItem_Click(object sender, EventArgs e) {
            firmwareUpdate.ShowDialog(this);
        }
    }
}
