/*
 * A dialog that shows a connected device's report and writes a firmware image to it. When the form
 * is shown, a BackgroundWorker runs LoadData with argument 0 to read the report into deviceData.
 * On completion the report is displayed and the button is enabled only if a device answered. The
 * button starts a new worker with argument 1, which writes firmware.bin in 1024-byte blocks and
 * appends a percentage line for each block. Both runs hold the shared USB mutex for the whole of
 * LoadData, and the form cannot close while a worker is busy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace glasses {

    public partial class FirmwareUpdate : Form {

        private GroupBox groupBox1;
        private RichTextBox richTextBox1;
        public BackgroundWorker loaderBackgroudWorker;
        /// <summary>
        /// Comes from the form's creator, so LoadData runs one at a time with any other code that
        /// waits on the same mutex.
        /// </summary>
        private Mutex usbMutex;
        /// <summary>
        /// LoadData writes this on the worker thread, and it is read on the UI thread only in
        /// RunWorkerCompleted, after the work has ended.
        /// </summary>
        private string deviceData;
        private Button button1;
        private Container components;

        public FirmwareUpdate(Mutex usbMutex) {
            this.usbMutex = usbMutex;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.groupBox1 = new GroupBox();
            this.richTextBox1 = new RichTextBox();
            this.button1 = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.richTextBox1);
            this.groupBox1.Dock = DockStyle.Top;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(284, 235);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Eszköz adatok";
            //
            // richTextBox1
            //
            this.richTextBox1.Dock = DockStyle.Fill;
            this.richTextBox1.Location = new Point(3, 16);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(278, 216);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            //
            // button1
            //
            this.button1.Enabled = false;
            this.button1.Location = new Point(12, 243);
            this.button1.Name = "button1";
            this.button1.Size = new Size(260, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Firmware frissítés";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            //
            // FirmwareUpdate
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 276);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpdate";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Firmware frissítés";
            this.FormClosing += new FormClosingEventHandler(this.FirmwareUpdate_FormClosing);
            this.Shown += new EventHandler(this.FirmwareUpdate_Shown);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void FirmwareUpdate_Shown(object sender, EventArgs e) {
            // A worker is created only when none is running, so a repeated Shown cannot start a
            // second device read.
            if (loaderBackgroudWorker == null || !loaderBackgroudWorker.IsBusy) {
                richTextBox1.Text = "Adatok betöltése...";
                // Cleared so that a read which throws before setting it leaves an empty box
                // instead of an earlier report.
                deviceData = "";
                loaderBackgroudWorker = new BackgroundWorker();
                loaderBackgroudWorker.WorkerReportsProgress = true;
                loaderBackgroudWorker.WorkerSupportsCancellation = true;
                loaderBackgroudWorker.DoWork += new DoWorkEventHandler(loaderBackgroudWorker_DoWork);
                loaderBackgroudWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loaderBackgroudWorker_RunWorkerCompleted);
                // Argument 0 selects the read-only branch of LoadData; this worker has no
                // ProgressChanged handler.
                loaderBackgroudWorker.RunWorkerAsync(0);
            }
        }

        private void loaderBackgroudWorker_DoWork(object sender, DoWorkEventArgs e) {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Blocks until the shared USB mutex is free; it is released even when LoadData throws.
            usbMutex.WaitOne();
            try {
                e.Result = LoadData(worker, e);
            } finally {
                usbMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Argument 0 reads the device's report and gives whether a device answered; argument 1
        /// writes firmware.bin from the program's folder to the device block by block.
        /// </summary>
        private bool LoadData(BackgroundWorker worker, DoWorkEventArgs e) {
            // A null result means no device is present; the read branch reports this as text, and
            // the write branch reports it as an exception.
            GlassesUsb usb = GlassesUsb.Open();
            if ((int)e.Argument == 0) {
                deviceData = usb == null ? "Nincs csatlakoztatott eszköz." : usb.ReadInfo();
                return usb != null;
            }
            if (usb == null) {
                throw new InvalidOperationException("Nincs csatlakoztatott eszköz.");
            }
            byte[] image = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firmware.bin"));
            // For a 2500-byte image the blocks start at 0, 1024 and 2048 with counts 1024, 1024
            // and 452, and the reported percents are 40, 81 and 100. An empty image writes nothing
            // and still returns true.
            for (int offset = 0; offset < image.Length; offset += 1024) {
                int count = Math.Min(1024, image.Length - offset);
                usb.WriteBlock(image, offset, count);
                int percent = (offset + count) * 100 / image.Length;
                // The UserState text, not the percent number, is what ProgressChanged appends to
                // the box.
                worker.ReportProgress(percent, "\n" + percent + "%");
            }
            return true;
        }

        private void loaderBackgroudWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // This replaces the "loading" message with the report or the no-device text.
            richTextBox1.Text = deviceData;
            // The short-circuit keeps e.Result unread when the work threw, because reading Result
            // after an error raises an exception.
            button1.Enabled = e.Error == null && (bool)e.Result;
        }

        private void loaderBackgroudWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            string text = e.UserState as string;
            // Each block's line is appended, so the percentages build up one under another.
            richTextBox1.Text = richTextBox1.Text + text;
        }

        private void button1_Click(object sender, EventArgs e) {
            if (loaderBackgroudWorker == null || !loaderBackgroudWorker.IsBusy) {
                // The button is disabled before the write starts so a second click cannot begin
                // another write; FwDownloadCompleted decides whether it is enabled again.
                button1.Enabled = false;
                loaderBackgroudWorker = new BackgroundWorker();
                loaderBackgroudWorker.WorkerReportsProgress = true;
                loaderBackgroudWorker.WorkerSupportsCancellation = true;
                loaderBackgroudWorker.DoWork += new DoWorkEventHandler(loaderBackgroudWorker_DoWork);
                // This completion handler differs from the read run: it appends a result line
                // instead of replacing the text.
                loaderBackgroudWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loaderBackgroudWorker_FwDownloadCompleted);
                loaderBackgroudWorker.ProgressChanged += new ProgressChangedEventHandler(loaderBackgroudWorker_ProgressChanged);
                loaderBackgroudWorker.RunWorkerAsync(1);
            }
        }

        /// <summary>
        /// After an error the button is enabled again, so that the update can be retried.
        /// </summary>
        private void loaderBackgroudWorker_FwDownloadCompleted(object sender, RunWorkerCompletedEventArgs e) {
            richTextBox1.Text = richTextBox1.Text + (e.Error == null ? "\nKész." : "\nHiba: " + e.Error.Message);
            // On success the button stays disabled.
            button1.Enabled = e.Error != null;
        }

        private void FirmwareUpdate_FormClosing(object sender, FormClosingEventArgs e) {
            // Closing is refused while either run is busy; once the run completes, the form can
            // close again.
            e.Cancel = loaderBackgroudWorker != null && loaderBackgroudWorker.IsBusy;
        }
    }
}
