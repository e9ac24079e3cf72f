/*
 * Merges the files that pushed computers sent back into the newest .ndf in the work folder, under
 * push/, and keeps copies in workdir\merger; MergeFileScannerData adds .cdf files from another
 * folder under file-scanner/. With the "domain" option, each .cdf's computer.xml supplies the
 * computer's domain. Computers outside mergeDomain are collected by base name first, so all of
 * their files are left out. Every step adds a line to _logEntries, which callers read after the
 * merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Utility;

namespace NetworkDetectiveHelper.Merger
{
    /// <summary>
    /// Merges the files the pushed computers sent back (*.cdf, *.sdf, *.wdf, *.ldf in the work
    /// folder) into the scan (the work folder's .ndf, under push/), and keeps copies in
    /// workdir\merger. mergeOption "domain" takes only the computers of mergeDomain (a computer's
    /// domain is read from its .cdf; its other files go with it). _logEntries tells what was done.
    /// </summary>
    public class MergeEngine
    {
        public List<string> _logEntries = new List<string>();

        /// <summary>
        /// Extensions are compared after ToLower, so ".CDF" matches too.
        /// </summary>
        static readonly string[] pushedExts = { ".cdf", ".sdf", ".wdf", ".ldf" };
        string workdir;
        string mergeOption;
        string mergeDomain;

        public MergeEngine(string workdir, string mergeOption, string mergeDomain)
        {
            this.workdir = workdir.Replace('\\', Path.DirectorySeparatorChar);
            // Lowercased here, so "Domain" or "DOMAIN" also turns on the domain filter.
            this.mergeOption = (mergeOption ?? "").ToLower();
            this.mergeDomain = mergeDomain ?? "";
        }

        public void MergeNow()
        {
            string ndf = FindNdf();
            if (ndf == null) return;
            string mergerDir = Path.Combine(workdir, "merger");
            MyUtility.RecreateDirClean(mergerDir, 2000);

            List<string> skipped = new List<string>();
            // Without the "domain" option or with an empty domain, nothing is skipped and every
            // pushed file is merged.
            if (mergeOption == "domain" && mergeDomain != "")
            {
                foreach (string cdf in Directory.GetFiles(workdir, "*.cdf"))
                {
                    string domain = ComputerDomain(cdf);
                    // The comparison ignores case; a .cdf whose domain cannot be read gives "", so
                    // while filtering that computer is skipped.
                    if (!string.Equals(domain, mergeDomain, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the lowercased base name is stored, so every file of the computer
                        // is skipped. Example: PC1.cdf in domain "other" adds "pc1", and PC1.sdf
                        // and pc1.wdf are then left out too.
                        skipped.Add(Path.GetFileNameWithoutExtension(cdf).ToLower());
                        _logEntries.Add("Skipped " + Path.GetFileName(cdf) + ": domain '" + domain + "' is not " + mergeDomain + ".");
                    }
                }
            }

            int merged = 0;
            // Sorting by path keeps the order of the merge and of the log lines the same from run
            // to run.
            foreach (string file in Directory.GetFiles(workdir).Where(f => pushedExts.Contains(Path.GetExtension(f).ToLower())).OrderBy(f => f))
            {
                if (skipped.Contains(Path.GetFileNameWithoutExtension(file).ToLower())) continue;
                Zip.AddFileToZip(ndf, file, "push");
                // true overwrites a copy of the same name already in the merger folder.
                File.Copy(file, Path.Combine(mergerDir, Path.GetFileName(file)), true);
                _logEntries.Add("Merged " + Path.GetFileName(file) + ".");
                merged++;
            }
            // The count covers only files actually merged, so skipped ones do not add to it.
            _logEntries.Add(merged + " pushed file(s) merged into " + Path.GetFileName(ndf) + ".");
        }

        /// <summary>The computers' file scanner data of an earlier collection (dir\*.cdf) into the scan, under file-scanner/.</summary>
        public void MergeFileScannerData(string dir)
        {
            string ndf = FindNdf();
            dir = dir.Replace('\\', Path.DirectorySeparatorChar);
            // FindNdf has already logged why, so this only stops.
            if (ndf == null) return;
            if (!Directory.Exists(dir))
            {
                _logEntries.Add("No file scanner data in " + dir + ".");
                return;
            }
            foreach (string cdf in Directory.GetFiles(dir, "*.cdf"))
            {
                Zip.AddFileToZip(ndf, cdf, "file-scanner");
                _logEntries.Add("Merged file scanner data " + Path.GetFileName(cdf) + ".");
            }
        }

        private string FindNdf()
        {
            // When there are several scans, the one written most recently is used; a missing work
            // folder also gives null.
            string ndf = Directory.Exists(workdir) ? Directory.GetFiles(workdir, "*.ndf").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault() : null;
            if (ndf == null)
            {
                _logEntries.Add("No scan (.ndf) in " + workdir + " to merge into.");
            }
            return ndf;
        }

        private static string ComputerDomain(string cdf)
        {
            try
            {
                byte[] xml = Zip.Read(cdf, "computer.xml");
                // The domain is the "domain" attribute of computer.xml's root element; a missing
                // entry or attribute gives "".
                return xml == null ? "" : (string)XElement.Load(new MemoryStream(xml)).Attribute("domain") ?? "";
            }
            catch
            {
                // Any failure to open the archive or parse the XML also gives "", so with a domain
                // filter that computer is left out.
                return "";
            }
        }
    }
}
