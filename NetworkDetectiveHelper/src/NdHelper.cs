using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper
{
    public static class NdHelper
    {
        /// <summary>The dispatcher's own flags, each with its value: the targets and the credentials it connects with.</summary>
        private static readonly List<string> dispatcherFlags = new List<string>() { "-computers", "-credsuser", "-credsepwd", "-credspwd", "-credsdomain", "-wmicred" };

        /// <summary>
        /// Turns the service's scan flags into the flags of the collector that runs on the scanned computer itself
        /// (nacmdline -pushtool, -rdc, -detector), in place and in order: the dispatcher's flags go with their values
        /// (the collector scans its own computer, as the account it was started with), as do empty flags; the GDPR
        /// file scans become the collector's personal data scan, -gdprquick as -pii and -gdprdeep as -pii deep.
        /// </summary>
        public static void TranslatePushScanFlags(List<string> flags)
        {
            var result = new List<string>();
            for (int i = 0; i < flags.Count; i++)
            {
                string flag = flags[i].Trim().ToLower();
                if (dispatcherFlags.Contains(flag))
                {
                    i++;
                }
                else if (flag == "-gdprquick")
                {
                    result.Add("-pii");
                }
                else if (flag == "-gdprdeep")
                {
                    result.Add("-pii");
                    result.Add("deep");
                }
                else if (flag != "")
                {
                    result.Add(flags[i]);
                }
            }
            flags.Clear();
            flags.AddRange(result);
        }
    }
}
