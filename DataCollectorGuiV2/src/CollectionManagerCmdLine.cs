using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataCollectorGuiV2.Wizard;
using Utility;

namespace DataCollectorGuiV2
{
    /// <summary>
    /// The command-line runs (NetworkDetectiveCmdline): each mode runs collections in the work folder, where the
    /// inspector service reads their results.
    /// </summary>
    public static partial class CollectionManager
    {
        /// <summary>The run flags: the command line first, then the lines of the settings file, so the command line wins.</summary>
        private static List<string> flags = new List<string>();
        private static string workdir = "";
        private static bool silent = false;

        /// <summary>
        /// Reads the shared options into the wizard's settings: -file (a run file as WizardData.SaveRuntimeSettingToFile
        /// writes it; a relative name is looked for in the work folder first), -outbase (default: the machine name and
        /// MAC), -outdir; and -workdir (default: the current folder), -silent.
        /// </summary>
        public static void SetCommonGlobals(string[] args)
        {
            flags = new List<string>(args);
            workdir = MyUtility.ArgGetString(args, "-workdir", Environment.CurrentDirectory);
            WizardData.outbase = WizardData.outdir = "";
            string file = MyUtility.ArgGetString(args, "-file", "");
            if (file != "")
            {
                if (File.Exists(Path.Combine(workdir, file)))
                    file = Path.Combine(workdir, file);
                if (!WizardData.LoadRuntimeSettingsFromFile(file))
                    throw new FileNotFoundException("The settings file cannot be read: " + file, file);
                flags.AddRange(File.ReadAllLines(file));
            }
            WizardData.outbase = MyUtility.ArgGetString(args, "-outbase", WizardData.outbase);
            if (WizardData.outbase == "")
                WizardData.outbase = NetworkDetective.DataCollection.GetLocalRunOutbase();
            WizardData.outdir = MyUtility.ArgGetString(args, "-outdir", WizardData.outdir);
            silent = MyUtility.ArgHave(flags, "-silent");
        }

        /// <summary>
        /// The plain run: the collections of the flags (the network one unless -nondf or localOnly) into the work folder,
        /// their files left there and copied to -outdir, or zipped into &lt;outdir&gt;\&lt;outbase&gt;.zip when zip is set.
        /// -local collects only this computer, into &lt;workdir&gt;\cdf; -buildipsfile F -src S3DB writes the addresses that
        /// answered in a scan database into F; -test only tests the domain controller credentials (SUCCESS or FAILED).
        /// </summary>
        public static void StartCollectionsFromCmdLine(string[] args, bool localOnly, bool zip)
        {
            if (MyUtility.ArgHave(flags, "-test"))
            {
                // The settings test (the inspector's ndcwizardsettings): the domain controller and credentials of the flags.
                List<string> debug = new List<string>();
                string dc = MyUtility.ArgGetString(flags, "-dc", "");
                try
                {
                    List<DomainController.DcDomain> domains = DomainController.DcUtilities.GetDomainsAndOus(MyUtility.ArgGetString(flags, "-credsuser", ""), MyUtility.ArgGetString(flags, "-credspwd", ""), dc, false, false, ref debug, true);
                    Console.WriteLine(domains.Count > 0 ? "SUCCESS: " + string.Join(", ", domains) : "FAILED: The credentials are not valid for the domain controller " + dc);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FAILED: " + e.Message);
                }
                return;
            }
            if (MyUtility.ArgHave(flags, "-buildipsfile"))
            {
                NetworkDetective.DataCollection.BuildIpsFile(MyUtility.ArgGetString(flags, "-buildipsfile", ""), MyUtility.ArgGetString(flags, "-src", ""));
                return;
            }
            if (MyUtility.ArgHave(flags, "-local"))
            {
                localOnly = true;
                flags.Add("-computer");
                if (WizardData.outdir == "")
                    WizardData.outdir = Path.Combine(workdir, "cdf");
            }
            bool network = !localOnly && (!MyUtility.ArgHave(flags, "-nondf") || MyUtility.ArgHave(flags, "-securitynet"));

            MyUtility.CreateDir(workdir);
            RunCollections(workdir, WizardData.outbase, flags, network);

            string outdir = WizardData.outdir != "" ? WizardData.outdir : workdir;
            MyUtility.CreateDir(outdir);
            List<string> exts = new List<string>();
            if (network)
                exts.Add(".ndf");
            if (MyUtility.ArgHave(flags, "-computer"))
                exts.AddRange(new string[] { ".cdf", ".wdf" });
            if (MyUtility.ArgHave(flags, "-security"))
                exts.Add(".sdf");
            List<string> results = exts.Select(ext => Path.Combine(workdir, WizardData.outbase + ext)).Where(File.Exists).ToList();
            if (zip)
            {
                Zip.Compress(Path.Combine(outdir, WizardData.outbase + ".zip"), results, Path.Combine(workdir, "ziptmp"));
                Say("Results: " + Path.Combine(outdir, WizardData.outbase + ".zip"));
                return;
            }
            foreach (string result in results)
            {
                if (Path.GetFullPath(outdir) != Path.GetFullPath(workdir))
                    File.Copy(result, Path.Combine(outdir, Path.GetFileName(result)), true);
                Say("Results: " + Path.Combine(outdir, Path.GetFileName(result)));
            }
        }

        /// <summary>A run the detector pushed to a computer: its own data (-computer, -security), loose with -nozip.</summary>
        public static void StartCollectionsFromCmdLineForDetector(string[] args)
        {
            StartCollectionsFromCmdLine(args, true, !MyUtility.ArgHave(flags, "-nozip"));
        }

        /// <summary>
        /// pushtool and computerscanner: this computer's data (and its security data with -security), zipped unless -nozip;
        /// rdc: the collections of the settings file, zipped into &lt;workdir&gt;\&lt;outbase&gt;.zip; scripted: the same, silent.
        /// </summary>
        public static void StartCollectionsFromCmdLineForSpecialCase(string[] args, string mode)
        {
            if (mode == "pushtool" || mode == "computerscanner")
            {
                flags.Add("-computer");
                StartCollectionsFromCmdLine(args, true, !MyUtility.ArgHave(flags, "-nozip"));
                return;
            }
            silent = silent || mode == "scripted";
            StartCollectionsFromCmdLine(args, false, true);
        }

        /// <summary>Writes this computer's installed updates into &lt;workdir&gt;\&lt;outbase&gt;-updates.xml.</summary>
        public static void StartGetWindowsUpdates()
        {
            MyUtility.CreateDir(workdir);
            Say("Results: " + NetworkDetective.DataCollection.RunWindowsUpdates(workdir, WizardData.outbase));
        }

        private static void Say(string line)
        {
            if (!silent)
                Console.WriteLine(line);
        }
    }
}
