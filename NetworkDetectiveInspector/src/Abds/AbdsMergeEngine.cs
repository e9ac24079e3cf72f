using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Abds
{
    /// <summary>
    /// Puts the ABDS (agent-based threat scan) results into a scan: the results' JSON becomes the
    /// .ndf's abds-results.txt, replacing earlier ones. tmpDir is the staging folder; cleanup
    /// removes it afterwards.
    /// </summary>
    public class AbdsMergeEngine
    {
        public void MergeFromString(string ndfPath, string json, string tmpDir, bool cleanup)
        {
            ndfPath = ndfPath.Replace('\\', Path.DirectorySeparatorChar);
            tmpDir = tmpDir.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(ndfPath) || string.IsNullOrEmpty(json)) return;
            Directory.CreateDirectory(tmpDir);
            string file = Path.Combine(tmpDir, "abds-results.txt");
            File.WriteAllText(file, json);
            Zip.AddFileToZip(ndfPath, file, "");
            if (cleanup)
            {
                MyUtility.DeleteDir(tmpDir, 2000);
            }
        }

        /// <summary>Earlier results kept in a file (the site's scans\current\abds-results.txt); none, nothing merged.</summary>
        public void MergeFromFile(string ndfPath, string jsonFile, string tmpDir, bool cleanup)
        {
            jsonFile = jsonFile.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(jsonFile)) return;
            MergeFromString(ndfPath, File.ReadAllText(jsonFile), tmpDir, cleanup);
        }
    }
}
