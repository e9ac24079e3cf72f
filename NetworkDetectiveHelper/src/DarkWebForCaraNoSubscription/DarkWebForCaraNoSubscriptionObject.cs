/*
 * Pairs a domain with its results text; instances are the rows the helper writes to idAgent.
 */
namespace NetworkDetectiveHelper.DarkWebForCaraNoSubscription
{
    public class DarkWebForCaraNoSubscriptionObject
    {
        public string Domain = "";
        public string Results = "";
        public DarkWebForCaraNoSubscriptionObject(string domain, string results)
        {
            Domain = domain;
            Results = results;
        }
    }
}
