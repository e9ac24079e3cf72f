/*
 * Lists the site's scans\current folder under the repository lock. Only files whose extension is
 * in Work.scanFileExts are included, sorted by name, one tab-separated line each: name, size in
 * bytes, and last write time (UTC).
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Lists the site's finished scans (the scan files in scans\current): one line per file,
    /// name, size in bytes and last change (UTC).
    /// </summary>
    static class ListFinishedScans
    {
        public static void Run(Cmd cmd, string threadId)
        {
            try
            {
                string folder = Path.Combine(SiteRepository.Folder(cmd), "scans", "current");
                StringBuilder sb = new StringBuilder();
                lock (Work.repositoryLock)
                {
                    if (Directory.Exists(folder))
                    {
                        // The extension is lowercased before the lookup, so "a.ZIP" matches if
                        // scanFileExts holds ".zip".
                        foreach (FileInfo fi in new DirectoryInfo(folder).GetFiles().Where(f => Work.scanFileExts.Contains(f.Extension.ToLower())).OrderBy(f => f.Name))
                        {
                            sb.AppendLine(fi.Name + "\t" + fi.Length + "\t" + fi.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }
                }
                // A missing folder and a folder with no matching files give the same text.
                cmd.result = sb.Length == 0 ? "No finished scans." : sb.ToString();
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
