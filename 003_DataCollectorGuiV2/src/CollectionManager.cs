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
    public static class CollectionManager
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
                if (!MyUtility.ArgHave(flags, "-nondf") || MyUtility.ArgHave(flags, "-securitynet"))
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
    }
}
