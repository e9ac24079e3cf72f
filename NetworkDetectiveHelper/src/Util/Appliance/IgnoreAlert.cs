/*
 * Records an alert type and the items ignored for it, with a creation time. The type is stored
 * both as PlusBulletin flags and as a name string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NetworkDetectiveHelper.Util.Appliance
{
    [Serializable]
    public class IgnoreAlert
    {
        public PlusBulletin AlertType { get; set; }

        public string AlertTypeEx { get; set; }

        public List<IgnoreItem> IgnoredItems { get; set; }

        public DateTime DateCreated { get; set; }

        public IgnoreAlert()
        {
            IgnoredItems = new List<IgnoreItem>();
            AlertTypeEx = "";
        }

        /// <summary>
        /// Prefers the name in AlertTypeEx when it is an AlertType name. Otherwise it uses the name
        /// of the AlertType flag value. If neither matches, it returns AlertType.None. The
        /// constructor sets AlertTypeEx to "", so a fresh object uses the flag value.
        /// </summary>
        public AlertType GetAlertType()
        {
            try
            {

                if (string.IsNullOrEmpty(AlertTypeEx) == false && Enum.IsDefined(typeof(AlertType), AlertTypeEx))
                {
                    return (AlertType)Enum.Parse(typeof(AlertType), AlertTypeEx);
                }
                else if(Enum.IsDefined(typeof(AlertType), this.AlertType.ToString()))
                {
                    return (AlertType)Enum.Parse(typeof(AlertType), this.AlertType.ToString());
                }
                return NetworkDetectiveHelper.Util.Appliance.AlertType.None;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return NetworkDetectiveHelper.Util.Appliance.AlertType.None;
            }
        }
        public override string ToString()
        {
            return this.GetAlertType().ToString();
        }



    }
}
