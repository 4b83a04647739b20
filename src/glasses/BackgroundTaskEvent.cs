/*
 * A plain data holder for one event; the constructor sets only eventId, and the other fields keep
 * their defaults.
 */
namespace glasses {

    internal class BackgroundTaskEvent {

        public int eventId;
        public int eventType;
        public uint contentId;
        public string message;
        public string path;

        public BackgroundTaskEvent(int eventId) {
            this.eventId = eventId;
        }
    }
}
