/*
 * Holds one darkwebid row as six text fields, each empty until the caller sets it.
 */
namespace NetworkDetectiveHelper.DarkWebId {
    public class DarkWebIdObject
    {
        public string Email = "";
        public string EmailDomain = "";
        public string Password = "";
        public string CompromiseDate = "";
        public string Source = "";
        public string FromObject = "";
    }
}
