// Stand-in for the glasses and their USB link, which these machines lack: the folder that the
// environment variable GLASSES_USB names is the connected device; its info.txt is what the device
// reports, and the firmware written to it lands in its firmware.bin.
using System;
using System.IO;

namespace glasses {

    internal class GlassesUsb {

        private string folder;

        private GlassesUsb(string folder) {
            this.folder = folder;
        }

        /// <summary>
        /// Gives null when no glasses are connected.
        /// </summary>
        public static GlassesUsb Open() {
            string folder = Environment.GetEnvironmentVariable("GLASSES_USB");
            return Directory.Exists(folder) ? new GlassesUsb(folder) : null;
        }

        public string ReadInfo() {
            return File.ReadAllText(Path.Combine(folder, "info.txt"));
        }

        /// <summary>
        /// The block at offset 0 starts a new image; the others follow it.
        /// </summary>
        public void WriteBlock(byte[] data, int offset, int count) {
            using (FileStream file = new FileStream(Path.Combine(folder, "firmware.bin"), offset == 0 ? FileMode.Create : FileMode.Append)) {
                file.Write(data, offset, count);
            }
        }
    }
}
