using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Utility;

namespace DataCollectorGuiV2
{
    /// <summary>
    /// Runs the collections a run file's flags describe (WizardData.SaveRuntimeSettingToFile writes
    /// them) through the collection engines, and packs their results into the assessment file
    /// &lt;outdir&gt;/&lt;outbase&gt;.zip.
    /// </summary>
    public static partial class CollectionManager
    {
        /// <summary>
        /// Runs the chosen collections and returns the path of the assessment file.
        /// </summary>
        public static string StartCollections(IList<string> flags)
        {
            string outdir = MyUtility.ArgGetString(flags, "-outdir", "");
            string outbase = MyUtility.ArgGetString(flags, "-outbase", "");
            string workdir = Path.Combine(Path.GetTempPath(), "ndc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workdir);

            try
            {
                RunCollections(workdir, outbase, flags, !MyUtility.ArgHave(flags, "-nondf") || MyUtility.ArgHave(flags, "-securitynet"));

                Directory.CreateDirectory(outdir);
                string zip = Path.Combine(outdir, outbase + ".zip");
                if (File.Exists(zip)) File.Delete(zip);
                ZipFile.CreateFromDirectory(workdir, zip);
                return zip;
            }
            finally
            {
                try { Directory.Delete(workdir, true); } catch { }
            }
        }

        /// <summary>
        /// Runs the network collection (when network is set), the local computer collection (-computer) and the
        /// security collection (-security) of the flags into workdir.
        /// </summary>
        private static void RunCollections(string workdir, string outbase, IList<string> flags, bool network)
        {
            if (network)
            {
                NetworkDetective.DataCollection.RunNetwork(workdir, outbase, flags);
            }
            if (MyUtility.ArgHave(flags, "-computer"))
            {
                NetworkDetective.DataCollection.RunLocal(Environment.CurrentDirectory, workdir, outbase, "", true, "", false, false, false, false, false, false, "", "", "", false, false, 5, null, false);
            }
            if (MyUtility.ArgHave(flags, "-security"))
            {
                List<string> args = new List<string>() { "-testports", "-wifi", "-policies", "-screensaver", "-usb", "-nozip", "-sdfbase", Path.Combine(workdir, outbase) };
                if (!MyUtility.ArgHave(flags, "-skipinternet")) args.Add("-testurls");
                SecurityDetective.DataCollection.Run(args, Environment.CurrentDirectory);
            }
        }
    }
}
