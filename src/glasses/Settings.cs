/*
 * Keeps per-user settings in one shared instance backed by a key under the current user's registry
 * hive. The constructor reads the beta-tester flag and the stored credentials once, and after that
 * the getters return cached values. Credentials are stored as one string, username and password
 * joined by Credentials.separator, encrypted with DPAPI for the current user. The setter updates
 * the cache only after the registry write succeeds; any exception leaves the cache unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace glasses {

    internal partial class Settings {

        private string subkey;
        private Credentials _userCredentials;
        private bool _betaTester;

        /// <summary>
        /// This is built once during type initialisation, and Instance returns this same object
        /// every time.
        /// </summary>
        private static readonly Settings m_instance = new Settings();

        /// <summary>
        /// Creates the program's key and loads what the userCredentials setter stores there; a
        /// failure is swallowed and leaves the defaults.
        /// </summary>
        private Settings() {
            subkey = @"Software\glasses";
            try {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(subkey);
                // A missing value counts as 0 and any non-zero integer as true. A non-integer
                // value throws, and through the catch below it also skips loading the credentials.
                _betaTester = (int)key.GetValue("betaTester", 0) != 0;
                byte[] encrypted = key.GetValue("credits") as byte[];
                if (encrypted != null) {
                    string joined = Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser));
                    // The split happens at the first separator, so "a§$§b§$§c" gives username "a"
                    // and password "b§$§c"; a password may contain the separator, but a username
                    // may not.
                    int at = joined.IndexOf(Credentials.separator, StringComparison.Ordinal);
                    _userCredentials = new Credentials(joined.Substring(0, at), joined.Substring(at + Credentials.separator.Length));
                }
            } catch (Exception) {
            }
        }

        private Settings(Settings other) {
            throw new InvalidOperationException("singleton cannot be copy-constructed");
        }

        public static Settings Instance {
            get {
                return m_instance;
            }
        }

        public bool betaTester {
            get {
                return _betaTester;
            }
        }

        public Credentials userCredentials {
            get {
                return _userCredentials;
            }
            set {
                try {
                    if (value == null) {
                        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey, true)) {
                            // Passing false means a missing value is not treated as an error.
                            key.DeleteValue("credits", false);
                        }
                        _userCredentials = value;
                        return;
                    }

                    string joined = value.username + Credentials.separator + value.password;
                    byte[] plain = Encoding.UTF8.GetBytes(joined);
                    // CurrentUser scope lets only the same Windows user decrypt this, as the
                    // constructor does with Unprotect.
                    byte[] encrypted = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);

                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey, true)) {
                        key.SetValue("credits", encrypted);
                    }
                    _userCredentials = value;
                } catch (Exception) {
                }
            }
        }
    }
}
