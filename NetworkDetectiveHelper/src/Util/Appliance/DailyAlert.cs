/*
 * Holds one daily alert email configuration: subject, recipients, format, sort order and which
 * alerts and detector policies it covers. Alerts are kept twice, as a list of names and as
 * PlusBulletin flags; policies are kept as a DetectorPolicyType list and as a list of names. The
 * Get and Set methods convert between these stored forms and lists of the enum types AlertType and
 * DetectorPolicyTypeEx. Each setter rewrites both stored forms together. Errors are caught and
 * written to the console, so callers get an empty or partial list, or an unchanged object, instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NetworkDetectiveHelper.Util.Appliance.DetectorPolicies;

namespace NetworkDetectiveHelper.Util.Appliance
{
    [Serializable]
    public class DailyAlert
    {
        public string Subject { get; set; }

        public List<string> Recipients { get; set; }

        public bool Enabled { get; set; }
        public PlusBulletin Bulletins { get; set; }
        public List<string> SelectedAlerts { get; set; }

        public EmailFormat EmailFormat { get; set; }

        public DailyAlertEmailSortOrder EmailSortOrder { get; set; }

        public bool SuppressNoIssueAlerts { get; set; }

        public List<DetectorPolicyType> AppliedPolicies { get; set; }
        public List<string> AppliedPoliciesEx { get; set; }

        public bool IncludeActionLinks { get; set; }


        /// <summary>
        /// Starts every list empty so the getters can enumerate them straight after construction.
        /// </summary>
        public DailyAlert()
        {
            Recipients = new List<string>();
            AppliedPolicies = new List<DetectorPolicyType>();
            SelectedAlerts = new List<string>();
            AppliedPoliciesEx = new List<string>();
        }

        /// <summary>
        /// Builds the result in two passes: first the stored names, then the alerts decoded from
        /// the Bulletins flags. Duplicates arising from the flags are skipped, but repeated names
        /// in SelectedAlerts are kept. If SelectedAlerts is null, the loop throws and an empty list
        /// is returned.
        /// </summary>
        public List<AlertType> GetSelectedAlerts()
        {
            List<AlertType> results = new List<AlertType>();

            try
            {

                foreach (string strAlert in SelectedAlerts)
                {
                    // Names are matched exactly and case-sensitively; names not in AlertType are
                    // dropped silently.
                    if (Enum.IsDefined(typeof(AlertType), strAlert))
                    {
                        results.Add((AlertType)System.Enum.Parse(typeof(AlertType), strAlert));
                    }
                }

                List<AlertType> bulletinList = ConvertBulletinsToAlertList(Bulletins);

                foreach(AlertType alert in bulletinList)
                {
                    if (results.Contains(alert) == false)
                    {
                        results.Add(alert);
                    }
                }
                   

      
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return results;
        }

        /// <summary>
        /// A null list leaves both stored forms unchanged. Otherwise every alert name is stored.
        /// Only names that also exist in PlusBulletin are ORed into the new flag value, which
        /// replaces Bulletins.
        /// </summary>
        public void SetSelectedAlerts(List<AlertType> alertTypes)
        {
            try
            {
                if (alertTypes != null)
                {
                    PlusBulletin newBit = 0;
                    List<string> newAlerts = new List<string>();

                    foreach(AlertType alert in alertTypes)
                    {
                        string alertName = alert.ToString();
                        newAlerts.Add(alertName);

                        if (Enum.IsDefined(typeof(PlusBulletin), alertName))
                        {
                            newBit |= (PlusBulletin)Enum.Parse(typeof(PlusBulletin), alertName);
                        }
                          

                    }

                    SelectedAlerts = newAlerts;
                    Bulletins = newBit;

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the alerts whose names match a flag set in the value. A value of zero returns an
        /// empty list.
        /// </summary>
        public static List<AlertType> ConvertBulletinsToAlertList(PlusBulletin plusBulletins)
        {

            try
            {
                if (plusBulletins == 0)
                {
                    return new List<AlertType>();
                }

                List<AlertType> results = new List<AlertType>();
                // The value's text form is split on commas, which is how a combination of flag
                // names is written. Spaces are removed, so "A, B" gives "A" and "B".
                string[] parts = plusBulletins.ToString().Replace(" ", "").Split(',');

                foreach (string strAlert in parts)
                {
                    if (Enum.IsDefined(typeof(AlertType), strAlert))
                    {
                        results.Add((AlertType)System.Enum.Parse(typeof(AlertType), strAlert));
                    }
                }
                
                return results;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new List<AlertType>();
            }
        }

        /// <summary>
        /// Merges the DetectorPolicyType list, converted by name, with AppliedPoliciesEx, without
        /// duplicates and in that order. A name in both lists appears once. A null
        /// AppliedPoliciesEx throws inside the try, so the result is an empty list even if the
        /// first list had entries.
        /// </summary>
        public List<DetectorPolicyTypeEx> GetAppliedPolicies()
        {
            try
            {
                if (AppliedPolicies == null) return new List<DetectorPolicyTypeEx>();
                List<DetectorPolicyTypeEx> results = new List<DetectorPolicyTypeEx>();
                foreach (DetectorPolicyType type in AppliedPolicies)
                {
                    string name = type.ToString();
                    if (Enum.IsDefined(typeof(DetectorPolicyTypeEx), name))
                    {
                        DetectorPolicyTypeEx newType = (DetectorPolicyTypeEx)Enum.Parse(typeof(DetectorPolicyTypeEx), name);
                        if (results.Contains(newType) == false)
                        {
                            results.Add(newType);
                        }
                        
                    }
                }

                foreach (string name in AppliedPoliciesEx)
                {
                    if (Enum.IsDefined(typeof(DetectorPolicyTypeEx), name))
                    {
                        DetectorPolicyTypeEx newType = (DetectorPolicyTypeEx)Enum.Parse(typeof(DetectorPolicyTypeEx), name);
                        if (results.Contains(newType) == false)
                        {
                            results.Add(newType);
                        }

                    }
                }

                return results;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new List<DetectorPolicyTypeEx>();
            }
        }

        /// <summary>
        /// Every policy name goes into AppliedPoliciesEx. Only names that also exist in
        /// DetectorPolicyType go into AppliedPolicies, so that list may hold a subset. A null
        /// argument changes nothing.
        /// </summary>
        public void SetAppliedPolicies(List<DetectorPolicyTypeEx> policies)
        {
            try
            {
                if (policies == null) return;
                List<string> newNames = new List<string>();
                List<DetectorPolicyType> types = new List<DetectorPolicyType>();
                foreach (DetectorPolicyTypeEx item in policies)
                {
                    string name = item.ToString();
                    newNames.Add(name);

                    if (Enum.IsDefined(typeof(DetectorPolicyType), name))
                    {
                        types.Add((DetectorPolicyType)Enum.Parse(typeof(DetectorPolicyType), name));
                    }
                }

                AppliedPolicies = types;
                AppliedPoliciesEx = newNames;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

    }
}
