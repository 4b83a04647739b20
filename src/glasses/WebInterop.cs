/*
 * Offers two COM-visible methods to page script: saveUser stores credentials through Settings, and
 * logout removes them. Both go through the userCredentials setter, which writes the registry.
 */
using System;
using Microsoft.Win32;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SHDocVw;
using System.Security.Permissions;

namespace glasses {
    /// <summary>
    /// Javascript-kezelo operaciok.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class WebInterop : Attribute {

        public void saveUser(object username, object password) {

            string u = username as string;
            string p = password as string;

            // The arguments arrive as object; if either one is null or not a string, the call does
            // nothing.
            if (u != null && p != null) {
                Settings.Instance.userCredentials = new Credentials(u, p);
            }

        }

        public void logout() {

            // Clear credentials.
            Settings.Instance.userCredentials = null;

        }


    }
}
