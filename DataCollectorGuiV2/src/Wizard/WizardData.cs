/*
 * Holds the wizard's settings as static fields that every screen reads and writes.
 * SaveRuntimeSettingToFile turns them into flag lines, and LoadRuntimeSettingsFromFile reads such
 * lines back, so a flag renamed in one must be renamed in the other. skipOptions ties each skip
 * field to its flag and caption for the saver and for GetSkippedMsg, but the loader spells the
 * skip flags out itself. Credentials are written in one of two shapes depending on
 * isActiveDirectory, and the loader chooses the shape by whether -dc has a non-empty value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DataCollectorGuiV2.Wizard
{
    /// <summary>
    /// The settings the wizard's screens collect. The collection runs from them, and they are saved
    /// as a run file: one flag per line, a flag's value on the line after it.
    /// </summary>
    public static class WizardData
    {
        public static MainForm mainForm = null;

        // Scan Type
        public static bool ndfChecked = false;
        public static bool cdfChecked = false;
        public static bool sdfChecked = false;
        public static bool sdfNetChecked = false;

        // Active Directory, Scan Credentials, Local Domains
        public static bool isActiveDirectory = false;
        public static string adUser = "";
        public static string adPwd = "";
        public static string adDomain = "";
        public static List<DomainController.DcDomain> adDomainList = new List<DomainController.DcDomain>();
        public static List<string> adScope = new List<string>();
        public static string scanUser = "";
        public static string scanPwd = "";

        // External Domains, SNMP
        public static List<string> externalDomains = new List<string>();
        public static bool darkWebEnabled = false;
        /// <summary>
        /// One community string to start with; the loader replaces the whole list with the -snmp
        /// values, so a loaded file without -snmp leaves the list empty.
        /// </summary>
        public static List<string> snmpList = new List<string>() { "public" };
        public static bool snmpNonPingable = false;
        /// <summary>
        /// Matches the loader's default of "10" when -snmptimeout is missing.
        /// </summary>
        public static int snmpTimeoutSeconds = 10;

        // Verify and Run
        public static string outdir = "";
        public static string outbase = "";
        public static bool removeSettingsFile = false;
        /// <summary>
        /// Read once, when the class is first used; neither the saver nor the loader writes or
        /// reads it.
        /// </summary>
        public static string localName = Environment.MachineName;

        // Advanced Options
        public static bool skipAdComputers = false;
        public static bool skipAd = false;
        public static bool skipDhcp = false;
        public static bool skipEventlogs = false;
        public static bool skipIdAgent = false;
        public static bool skipInternet = false;
        public static bool skipLevel2 = false;
        public static bool skipLogonEvents = false;
        public static bool skipNetwork = false;
        public static bool skipSpeedChecks = false;
        public static bool skipSqlServers = false;
        public static bool skipVMware = false;
        public static bool skipWhoIs = false;
        public static bool ignoreScanHost = false;

        /// <summary>
        /// The run file flag and the Advanced Options caption of each skip option, and which
        /// collection it belongs to: N the network collection, S the internet speed checks, D the
        /// security collection.
        /// </summary>
        private static (string flag, string caption, string groups, Func<bool> isSet)[] skipOptions =
        {
            ("-skipad", "Active Directory", "N", () => skipAd),
            ("-skipnetwork", "Network", "N", () => skipNetwork),
            ("-skipeventlogs", "Eventlogs", "N", () => skipEventlogs),
            ("-skipdhcp", "DHCP", "N", () => skipDhcp),
            ("-skipinternet", "Internet Trace", "ND", () => skipInternet),
            ("-skipwhois", "WHOIS", "N", () => skipWhoIs),
            ("-skiplevel2", "Level 2/3 Data", "N", () => skipLevel2),
            ("-skipadcomputers", "Active Directory Computer Query", "N", () => skipAdComputers),
            ("-skipsqlservers", "SQL Servers", "N", () => skipSqlServers),
            ("-skiplogonevents", "Logon Events", "ND", () => skipLogonEvents),
            ("-skipvmware", "VMware", "N", () => skipVMware),
            ("-skipspeedchecks", "Internet Speed Checks", "S", () => skipSpeedChecks),
            ("-skipidagent", "ID Agent", "N", () => skipIdAgent),
            ("-skipscanhost", "Scan Host", "N", () => ignoreScanHost),
        };

        /// <summary>
        /// "The following will be SKIPPED: ..." for the set options of the allowed collections, or ""
        /// when none is set.
        /// </summary>
        public static string GetSkippedMsg(bool ndfSkipsAllowed, bool speedCheckSkipsAllowed, bool sdfSkipsAllowed)
        {
            List<string> skipped = new List<string>();

            foreach (var o in skipOptions)
            {
                // A skip counts if any letter in its groups belongs to an allowed collection.
                // Example: skipInternet set, with only sdfSkipsAllowed true, is listed because
                // "ND" contains "D"; skipAd set is not listed because its group is only "N".
                bool allowed = (ndfSkipsAllowed && o.groups.Contains("N")) || (speedCheckSkipsAllowed && o.groups.Contains("S")) || (sdfSkipsAllowed && o.groups.Contains("D"));
                if (allowed && o.isSet()) skipped.Add(o.caption);
            }

            if (skipped.Count < 1) return "";
            // The captions come in skipOptions order, not in the order the options were set.
            return "The following will be SKIPPED: " + string.Join(", ", skipped.ToArray());
        }

        /// <summary>
        /// Writes the current settings as a run file. False when the file cannot be written.
        /// </summary>
        public static bool SaveRuntimeSettingToFile(string path)
        {
            List<string> lines = new List<string>();

            // -nondf is written when the network collection is off, the reverse of the other three
            // flags, which are written when on; the loader inverts it the same way.
            if (!ndfChecked) lines.Add("-nondf");
            if (cdfChecked) lines.Add("-computer");
            if (sdfChecked) lines.Add("-security");
            if (sdfNetChecked) lines.Add("-securitynet");

            // Written even when empty, as a flag line followed by an empty value line, so every
            // flag that takes a value keeps its value on the next line.
            lines.Add("-outdir"); lines.Add(outdir);
            lines.Add("-outbase"); lines.Add(outbase);

            // Domain credentials in an Active Directory, the scan credentials in a workgroup; the
            // additional credentials of a domain scan follow as -wmicred.
            if (isActiveDirectory)
            {
                lines.Add("-dc"); lines.Add(adDomain);
                lines.Add("-credsuser"); lines.Add(adUser);
                lines.Add("-credspwd"); lines.Add(adPwd);
                foreach (string dn in adScope) { lines.Add("-adscope"); lines.Add(dn); }
                // User and password share one value line; the loader splits it at the first '|',
                // so a '|' in the password stays in the password, while one in the user name moves
                // the split.
                if (scanUser != "") { lines.Add("-wmicred"); lines.Add(scanUser + "|" + scanPwd); }
            }
            else if (scanUser != "")
            {
                // With no scan user name, a workgroup file carries no credentials at all.
                lines.Add("-credsuser"); lines.Add(scanUser);
                lines.Add("-credspwd"); lines.Add(scanPwd);
            }

            foreach (string d in externalDomains) { lines.Add("-externaldomain"); lines.Add(d); }
            if (darkWebEnabled) lines.Add("-darkweb");

            foreach (string s in snmpList) { lines.Add("-snmp"); lines.Add(s); }
            if (snmpNonPingable) lines.Add("-snmpnonpingable");
            // Always written, so a loaded file sets the timeout even when the user never changed
            // it.
            lines.Add("-snmptimeout"); lines.Add(snmpTimeoutSeconds.ToString());

            // Every set skip option is written, whatever the chosen collections; GetSkippedMsg is
            // the only place that filters by group.
            foreach (var o in skipOptions)
            {
                if (o.isSet()) lines.Add(o.flag);
            }

            try
            {
                // WriteAllLines replaces any existing file at the path.
                File.WriteAllLines(path, lines.ToArray());
                return true;
            }
            catch
            {
                // Any exception, such as a missing folder or denied access, becomes false.
                return false;
            }
        }

        /// <summary>
        /// Reads a run file that SaveRuntimeSettingToFile wrote back into the settings. False when
        /// the file cannot be read.
        /// </summary>
        public static bool LoadRuntimeSettingsFromFile(string path)
        {
            List<string> lines;
            try
            {
                lines = new List<string>(File.ReadAllLines(path));
            }
            catch
            {
                return false;
            }

            // Single-value flags are looked up through ArgGetString with a default; repeated flags
            // use the values lambda below.
            Func<string, string, string> value = (flag, def) => Utility.MyUtility.ArgGetString(lines, flag, def);
            Func<string, List<string>> values = flag =>
            {
                List<string> list = new List<string>();
                // The i + 1 bound makes sure a value line exists, so a flag on the last line is
                // ignored. ++i steps over the value, so a value is never taken as a flag. Example:
                // "-snmp", "a", "-snmp", "b" gives a list of "a", "b".
                for (int i = 0; i + 1 < lines.Count; i++)
                {
                    if (lines[i] == flag) list.Add(lines[++i]);
                }
                return list;
            };

            ndfChecked = !lines.Contains("-nondf");
            cdfChecked = lines.Contains("-computer");
            sdfChecked = lines.Contains("-security");
            sdfNetChecked = lines.Contains("-securitynet");
            outdir = value("-outdir", "");
            outbase = value("-outbase", "");

            adDomain = value("-dc", "");
            // The domain scan is chosen only from a non-empty -dc value, so a file whose -dc value
            // is empty loads with the workgroup credential shape.
            isActiveDirectory = adDomain != "";
            // Read in both branches, although the saver writes -adscope only for a domain scan.
            adScope = values("-adscope");
            if (isActiveDirectory)
            {
                adUser = value("-credsuser", "");
                adPwd = value("-credspwd", "");
                // The default "|" makes both halves "" when the file has no -wmicred. Example:
                // "bob|p|w" gives user "bob" and password "p|w".
                string wmicred = value("-wmicred", "|");
                scanUser = wmicred.Substring(0, wmicred.IndexOf('|'));
                scanPwd = wmicred.Substring(wmicred.IndexOf('|') + 1);
            }
            else
            {
                // Clears the domain credentials so values from earlier in the session do not stay
                // behind.
                adUser = adPwd = "";
                scanUser = value("-credsuser", "");
                scanPwd = value("-credspwd", "");
            }

            externalDomains = values("-externaldomain");
            darkWebEnabled = lines.Contains("-darkweb");
            snmpList = values("-snmp");
            snmpNonPingable = lines.Contains("-snmpnonpingable");
            snmpTimeoutSeconds = int.Parse(value("-snmptimeout", "10"));

            // These literals must match the flags in skipOptions that the saver writes; a flag
            // missing from the file clears its setting.
            skipAd = lines.Contains("-skipad");
            skipNetwork = lines.Contains("-skipnetwork");
            skipEventlogs = lines.Contains("-skipeventlogs");
            skipDhcp = lines.Contains("-skipdhcp");
            skipInternet = lines.Contains("-skipinternet");
            skipWhoIs = lines.Contains("-skipwhois");
            skipLevel2 = lines.Contains("-skiplevel2");
            skipAdComputers = lines.Contains("-skipadcomputers");
            skipSqlServers = lines.Contains("-skipsqlservers");
            skipLogonEvents = lines.Contains("-skiplogonevents");
            skipVMware = lines.Contains("-skipvmware");
            skipSpeedChecks = lines.Contains("-skipspeedchecks");
            skipIdAgent = lines.Contains("-skipidagent");
            ignoreScanHost = lines.Contains("-skipscanhost");
            // True once the file is read; a flag missing from the file only resets its setting and
            // is not treated as an error.
            return true;
        }
    }
}
