using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// What the repository commands share: the site's folder (repositoryBase + the command's sitename)
    /// and the worker's log for the commands that are not handed one.
    /// </summary>
    static class SiteRepository
    {
        public static string Folder(Cmd cmd)
        {
            string siteName = "";
            if (cmd.parameters.ContainsKey("sitename")) siteName = cmd.parameters["sitename"];
            if (siteName.Trim() == "" || siteName.IndexOfAny(new char[] { '\\', '/' }) >= 0 || siteName.Trim('.') == "")
            {
                throw new Exception("Invalid site name: " + siteName);
            }
            return Path.Combine(Work.repositoryBase.Replace('\\', Path.DirectorySeparatorChar), siteName);
        }

        public static Log WorkerLog(string threadId)
        {
            return new Log(Path.Combine(Program.applicationPath, "log"), "commandrunnerworker-" + threadId + ".dbg");
        }

        /// <summary>A file name as the command gives it: one name inside the folder.</summary>
        public static string FileIn(string folder, string name)
        {
            if (name.Trim() == "" || name.IndexOfAny(new char[] { '\\', '/' }) >= 0 || name.Trim('.') == "")
            {
                throw new Exception("Invalid file name: " + name);
            }
            return Path.Combine(folder, name);
        }

        /// <summary>A zip of the files (path in the zip, file), in memory.</summary>
        public static byte[] Zip(List<KeyValuePair<string, string>> files)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, string> f in files)
                    {
                        zip.CreateEntryFromFile(f.Value, f.Key);
                    }
                }
                return ms.ToArray();
            }
        }
    }
}
