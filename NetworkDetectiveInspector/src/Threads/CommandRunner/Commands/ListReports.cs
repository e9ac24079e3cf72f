/*
 * Lists each subfolder of the site's reports folder, sorted by name, followed by its report files
 * indented two spaces with their sizes after a tab. The listing runs under the repository lock.
 * ReportFiles is also used by GetReports, so both commands see the same files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Lists the site's generated report sets (the folders the Reporter makes under reports\): each
    /// folder's name, then its report files (reportExts), indented, with their sizes.
    /// </summary>
    static class ListReports
    {
        /// <summary>
        /// Extensions are matched exactly as written, lower case, so a file ending in ".DOCX" is
        /// neither listed nor zipped.
        /// </summary>
        public static List<string> reportExts = new List<string> { ".docx", ".xlsx", ".png", ".vsd", ".pptx", ".tif", ".zip" };

        public static void Run(Cmd cmd, string threadId, Log log)
        {
            try
            {
                string folder = Path.Combine(SiteRepository.Folder(cmd), "reports");
                StringBuilder sb = new StringBuilder();
                lock (Work.repositoryLock)
                {
                    if (Directory.Exists(folder))
                    {
                        foreach (DirectoryInfo di in new DirectoryInfo(folder).GetDirectories().OrderBy(d => d.Name))
                        {
                            // A folder is listed even when it has no report files, as a name with
                            // no lines under it.
                            sb.AppendLine(di.Name);
                            foreach (FileInfo fi in ReportFiles(di))
                            {
                                sb.AppendLine("  " + fi.Name + "\t" + fi.Length);
                            }
                        }
                    }
                }
                // With no reports folder, or one with no subfolders, the result is this text
                // instead of an empty string.
                cmd.result = sb.Length == 0 ? "No reports." : sb.ToString();
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }

        public static IEnumerable<FileInfo> ReportFiles(DirectoryInfo folder)
        {
            // Only files directly in the folder are returned. Subfolders are not searched.
            return folder.GetFiles().Where(f => reportExts.Contains(f.Extension)).OrderBy(f => f.Name);
        }
    }
}
