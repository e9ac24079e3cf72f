using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2
{
    /// <summary>
    /// Runs the collections the wizard's settings describe through the collection engines and
    /// packs their results into the assessment file &lt;outdir&gt;/&lt;outbase&gt;.zip.
    /// </summary>
    public static class CollectionManager
    {
        /// <summary>
        /// Runs the chosen collections and returns the path of the assessment file.
        /// </summary>
        public static string StartCollections()
        {
            string outdir = WizardData.outdir;
            Directory.CreateDirectory(outdir);
            string workdir = Path.Combine(Path.GetTempPath(), "ndc-" + WizardData.outbase + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workdir);

            try
            {
                RunCollections(workdir);

                string zip = Path.Combine(outdir, WizardData.outbase + ".zip");
                if (File.Exists(zip)) File.Delete(zip);
                ZipFile.CreateFromDirectory(workdir, zip);
                return zip;
            }
            finally
            {
                try { Directory.Delete(workdir, true); } catch { }
            }
        }

        private static void RunCollections(string workdir)
        {
        }
    }
}
