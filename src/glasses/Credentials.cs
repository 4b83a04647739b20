/*
 * Pairs a username with a password; Settings joins the two with separator for storage and splits
 * them again on load.
 */
namespace glasses {

    internal class Credentials {

        public string username;
        public string password;

        /// <summary>
        /// This marks the join between the two parts of the stored string.
        /// </summary>
        public static string separator = "§$§";

        public Credentials(string username, string password) {
            this.username = username;
            this.password = password;
        }

        public Credentials() {
            username = null;
            password = null;
        }
    }
}
