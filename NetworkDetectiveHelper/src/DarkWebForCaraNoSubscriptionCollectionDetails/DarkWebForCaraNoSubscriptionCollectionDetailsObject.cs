/*
 * Turns a formatted UTC run date into a list holding one property and value pair keyed by a fixed
 * property name.
 */
using System.Collections.Generic;

namespace NetworkDetectiveHelper.DarkWebForCaraNoSubscriptionCollectionDetails
{

    public class DarkWebForCaraNoSubscriptionCollectionDetailsObject
    {
        private const string COLUMNNAME_darkWebNoSubscriptionRunDateFormattedUtc =
            "darkWebForCaraNoSubscriptionRunDateFormattedUtc";

        public string Property = "";
        public string Value = "";

        public DarkWebForCaraNoSubscriptionCollectionDetailsObject(
            string property, string value)
        {
            Property = property;
            Value = value;
        }

        public static List<DarkWebForCaraNoSubscriptionCollectionDetailsObject>
            GetDarkWebForCaraNoSubscriptionCollectionDetailsObjects(
                string darkWebNoSubscriptionRunDateFormattedUtc)
        {
            var list = new List<DarkWebForCaraNoSubscriptionCollectionDetailsObject>();

            // For input "X" the list holds one object with Property
            // darkWebForCaraNoSubscriptionRunDateFormattedUtc and Value "X"; the input is not
            // checked, so null or empty passes straight through.
            list.Add(new DarkWebForCaraNoSubscriptionCollectionDetailsObject(
                COLUMNNAME_darkWebNoSubscriptionRunDateFormattedUtc,
                darkWebNoSubscriptionRunDateFormattedUtc));

            return list;
        }
    }
}
