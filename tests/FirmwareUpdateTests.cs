/*
 * Drives the firmware dialog against a temporary folder that GLASSES_USB names as the device. Each
 * test pumps messages until the dialog's background worker finishes, then checks the text box and
 * the update button. The failure case also checks that the shared mutex was released.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using glasses;
using Xunit;

public class FirmwareUpdateTests : IDisposable {

    private string device = Path.Combine(Path.GetTempPath(), "glasses-test-device");
    private Mutex usbMutex = new Mutex();
    private FirmwareUpdate dialog;

    public FirmwareUpdateTests() {
        Directory.CreateDirectory(device);
        File.WriteAllText(Path.Combine(device, "info.txt"), "X1 1.0");
        // Removing an earlier image means the copy test compares against a freshly written file.
        File.Delete(Path.Combine(device, "firmware.bin"));
        Environment.SetEnvironmentVariable("GLASSES_USB", device);
        dialog = new FirmwareUpdate(usbMutex);
    }

    public void Dispose() {
        dialog.Dispose();
        Directory.Delete(device, true);
    }

    private T Control<T>(string name) {
        return (T)(object)dialog.Controls.Find(name, true)[0];
    }

    private void Run(Action start) {
        start();
        // Also waits while the worker is still null, in case the start call has not created it
        // yet.
        while (dialog.loaderBackgroudWorker == null || dialog.loaderBackgroudWorker.IsBusy) {
            Application.DoEvents();
        }
        // A final pump lets UI updates still queued after the worker stops reach the controls
        // before the assertions read them.
        Application.DoEvents();
    }

    [Fact]
    public void ShownReadsDeviceAndEnablesUpdate() {
        Run(dialog.Show);
        Assert.Equal("X1 1.0", Control<RichTextBox>("richTextBox1").Text);
        Assert.True(Control<Button>("button1").Enabled);
    }

    [Fact]
    public void ShownWithoutDeviceKeepsUpdateDisabled() {
        Environment.SetEnvironmentVariable("GLASSES_USB", null);
        Run(dialog.Show);
        Assert.Equal("Nincs csatlakoztatott eszköz.", Control<RichTextBox>("richTextBox1").Text);
        Assert.False(Control<Button>("button1").Enabled);
    }

    [Fact]
    public void UpdateWritesImageToDevice() {
        Run(dialog.Show);
        Run(Control<Button>("button1").PerformClick);
        // The reference image is firmware.bin in the test's working directory.
        Assert.Equal(File.ReadAllBytes("firmware.bin"), File.ReadAllBytes(Path.Combine(device, "firmware.bin")));
        Assert.EndsWith("100%\nKész.", Control<RichTextBox>("richTextBox1").Text);
        Assert.False(Control<Button>("button1").Enabled);
    }

    [Fact]
    public void FailedUpdateShowsErrorAndFreesMutex() {
        Run(dialog.Show);
        // Removing the device only after Show leaves the button enabled, so the click starts an
        // update that then fails.
        Environment.SetEnvironmentVariable("GLASSES_USB", null);
        Run(Control<Button>("button1").PerformClick);
        Assert.EndsWith("Hiba: Nincs csatlakoztatott eszköz.", Control<RichTextBox>("richTextBox1").Text);
        Assert.True(Control<Button>("button1").Enabled);
        // With a zero timeout, this returns true at once only if no other thread still holds the
        // mutex.
        Assert.True(usbMutex.WaitOne(0));
    }
}
