/*
 * Sorts downloaded connector files into the site's scan folders.
 * ProcessDownloadedFilesWithoutLabels walks the download folder and unpacks archives into numbered
 * temp folders. Plain scan files are copied into current when they are absent there or newer.
 * .ndf, .adf, .azdf and .aws files are queued in the four lists instead, and later reduced to the
 * one with the latest run date, which is read from a database extracted from each file.
 * ProcessLabeledFiles, ProcessSpecialCollectionFiles and CreateNdfIfNeeded work on the report's
 * work folder. The lists and the temp-folder counter are instance state shared by these calls, and
 * SetTmpFolder must set tmpBase before any temp folder is handed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NetworkDetectiveInspector;
using ReportScansResolver.Model;
using Utility;

namespace ReportScansResolver
{
    /// <summary>
    /// Turns downloaded connector files into the site's scan folders: newer scan files into current, one
    /// collection file (.ndf/.adf/.azdf/.aws) per kind by run date, labeled files into the work folder.
    /// Folder names are relative to the site's base folder.
    /// </summary>
    public class ScanFolderProcessor
    {
        private Log log;
        /// <summary>
        /// Holds a name relative to the base folder passed to the public methods, like
        /// currentFolder and tmpFolder below.
        /// </summary>
        private string downloadsFolder;
        private string currentFolder;
        private string tmpFolder;
        /// <summary>
        /// Counter behind the tmpN folder names. It is not reset anywhere, so names stay distinct
        /// for the life of the instance, even across runs.
        /// </summary>
        private int tmpFolderId = 0;
        /// <summary>
        /// Full path of the temp root. It is empty until SetTmpFolder runs, and then temp folders
        /// would resolve relative to the working directory.
        /// </summary>
        private string tmpBase = "";
        /// <summary>
        /// Full paths of queued collection files, one list per kind, filled by ProcessFile or
        /// ProcessSpecialCollectionFiles and read by the resolve steps. Paths can point into temp
        /// folders, so those folders must outlive the resolve.
        /// </summary>
        private List<string> ndfFiles = new List<string>();
        private List<string> adfFiles = new List<string>();
        private List<string> azdfFiles = new List<string>();
        private List<string> awsFiles = new List<string>();

        /// <summary>
        /// Only stores the arguments; nothing is touched on disk until a public method supplies the
        /// base folder.
        /// </summary>
        public ScanFolderProcessor(string downloadsFolder, string currentFolder, string tmpFolder, Log log)
        {
            this.downloadsFolder = downloadsFolder;
            this.currentFolder = currentFolder;
            this.tmpFolder = tmpFolder;
            this.log = log;
        }

        /// <summary>
        /// Must run before GetNextTmpFolder; both entry points that use temp folders call it first.
        /// </summary>
        public void SetTmpFolder(string baseFolder)
        {
            tmpBase = Path.Combine(baseFolder, tmpFolder);
        }

        /// <summary>
        /// Keeps the newest collection file of one kind in folder. The run date is the valColumn
        /// value of the table row whose propColumn equals runDateFormattedUtc. A candidate wins
        /// only when its date is strictly later, so ties keep the file already in place, and an
        /// unreadable candidate, dated DateTime.MinValue, never wins. Worked case: current 10:00,
        /// candidates 09:00 and 11:00. The current file is deleted, the 11:00 file is copied in
        /// under its own name, and the 09:00 candidate is deleted. Any error ends the method
        /// silently.
        /// </summary>
        private void ProcessSingleFileExtension(string folder, List<string> fileList, string getFilesSearchPattern, string table, string valColumn, string propColumn, bool removeOthers = false)
        {
            try
            {
                string currFileName = "";
                // Used only in log text: "*.ndf" becomes "NDF".
                string logFileName = getFilesSearchPattern.ToUpper().Replace("*.", "");
                DateTime currRunDateUtc = new DateTime();

                log.Write("Getting latest UTC from current " + logFileName + "...");

                // A fresh temp folder for each database read keeps extractions apart.
                string tmp = GetNextTmpFolder();
                string currNdfFile = "";
                // The run date of the first file already in the folder is the baseline. If that
                // file cannot be read, the baseline stays at DateTime.MinValue, so any readable
                // candidate will replace it.
                currRunDateUtc = GetUtcRunDateFromFolder(folder, tmp, ref currNdfFile, getFilesSearchPattern, table, valColumn, propColumn);

                if (currNdfFile == "")
                {
                    log.Write("No existing current " + logFileName + " file.");
                }
                else
                {
                    log.Write("Current " + logFileName + ": " + currNdfFile);
                    log.Write("Latest Current " + logFileName + " UTC: " + currRunDateUtc.ToString());
                    currFileName = currNdfFile;
                }

                // Starts as the current file, or empty, so if no candidate is newer nothing is
                // copied.
                string newestFileName = currNdfFile;

                log.Write("Comparing " + logFileName + "s to get latest...");

                foreach (string f in fileList)
                {
                    try
                    {
                        log.Write("   " + logFileName + ": " + f);
                        tmp = GetNextTmpFolder();
                        // A file that cannot be unpacked, or whose date does not parse, yields
                        // DateTime.MinValue here.
                        DateTime fileRunDateUtc = GetUtcRunDateFromS3DB(f, tmp, table, valColumn, propColumn);

                        log.Write("     UTC: " + fileRunDateUtc.ToString());

                        if (fileRunDateUtc > currRunDateUtc)
                        {
                            log.Write("     Newer");
                            currRunDateUtc = fileRunDateUtc;
                            newestFileName = f;
                        }
                        else
                        {
                            log.Write("     Older or the same");
                        }
                    }
                    catch { }
                }

                log.Write("  Using: " + newestFileName);
                log.Write("  UTC: " + currRunDateUtc.ToString());

                // A differing name means a candidate won. The old current file is removed and the
                // winner is copied into folder under its own file name.
                if (currFileName != newestFileName && newestFileName != "")
                {
                    MyUtility.FileDelete(currNdfFile);

                    FileInfo newestFileNameFi = new FileInfo(newestFileName);
                    currNdfFile = Path.Combine(folder, newestFileNameFi.Name);
                    MyUtility.CopyFile(newestFileName, currNdfFile);
                }

                // Losing candidates are deleted from where they were found. The winner's source
                // path is left as it is.
                foreach (string f in fileList)
                {
                    if (f != newestFileName)
                    {
                        MyUtility.FileDelete(f);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry point for unlabeled downloads, and the order of steps matters. ProcessFolder fills
        /// the four lists before they are resolved. The temp root is deleted only at the end,
        /// because queued files unpacked from archives live in it. Returns how many non-collection
        /// scan files were copied into current; collection files that replace current ones are not
        /// counted.
        /// </summary>
        public int ProcessDownloadedFilesWithoutLabels(string baseFolder)
        {
            int newFileCount = 0;

            ndfFiles.Clear();
            adfFiles.Clear();
            azdfFiles.Clear();
            awsFiles.Clear();

            string downloadFolder = Path.Combine(baseFolder, downloadsFolder);
            string currFolder = Path.Combine(baseFolder, currentFolder);
            SetTmpFolder(baseFolder);
            // Deleting and recreating the temp root discards leftovers of an earlier run before
            // any extraction starts.
            MyUtility.DeleteDir(tmpBase, 1000);
            MyUtility.CreateDir(tmpBase, 1000);

            log.Write("Processing folder: " + downloadFolder);
            ProcessFolder(downloadFolder, currFolder, "", ref newFileCount);

            // .ndf and .azdf keep the run date as a property/value pair, .adf as a name/data pair,
            // all in collectionDetails. .aws has its own reader.
            ProcessSingleFileExtension(currFolder, ndfFiles, "*.ndf", "collectionDetails", "value", "property");
            ProcessSingleFileExtension(currFolder, adfFiles, "*.adf", "collectionDetails", "data", "name");
            ProcessSingleFileExtension(currFolder, azdfFiles, "*.azdf", "collectionDetails", "value", "property");
            ProcessAwsExtension(currFolder, awsFiles);

            log.Write("Finished processing. New files: " + newFileCount);

            MyUtility.DeleteDir(tmpBase);
            return newFileCount;
        }

        /// <summary>
        /// Returns the run date of the first matching file in folder whose read does not throw, and
        /// points currNdfFile at it; later files are not read. With no match or a missing folder,
        /// the result is DateTime.MinValue and currNdfFile keeps its value.
        /// </summary>
        private DateTime GetUtcRunDateFromFolder(string folder, string tmp, ref string currNdfFile, string getFilesSearchPattern, string table, string valColumn, string propColumn)
        {
            DateTime result = new DateTime();

            try
            {
                foreach (string f in Directory.GetFiles(folder, getFilesSearchPattern))
                {
                    try
                    {
                        result = GetUtcRunDateFromS3DB(f, tmp, table, valColumn, propColumn);
                        currNdfFile = f;
                        break;
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Unpacks dbFile into tmp, opens the extracted database named by clrName and parses its
        /// runDateFormattedUtc value. Any failure leaves DateTime.MinValue. tmp is emptied before
        /// and after, so the same folder can be reused.
        /// </summary>
        private DateTime GetUtcRunDateFromS3DB(string dbFile, string tmp, string table, string valColumn, string propColumn)
        {
            DateTime result = new DateTime();

            SQLiteHelper.SQLiteDatabase _dbx = null;

            try
            {
                MyUtility.DeleteDir(tmp);
                string clrName = "";
                List<string> extractedFiles = NetworkDetectiveHelper.SqliteHelper.ExtractS3DB(dbFile, tmp, ref clrName);

                // An empty clrName skips the read and leaves the result at DateTime.MinValue.
                if (clrName != "")
                {
                    Thread.Sleep(1000);
                    clrName = Path.Combine(tmp, clrName);

                    try
                    {
                        _dbx = NetworkDetectiveHelper.SqliteHelper.OpenDatabase(clrName, table);
                        _dbx.Open();
                        string runDateUtc = "";
                        string propVal = _dbx.GetStringFromDatabase(table, valColumn, propColumn + " = 'runDateFormattedUtc'", ref runDateUtc);
                        // Needs exactly a four-digit year, two-digit month and day, and 24-hour
                        // time with seconds; surrounding whitespace is allowed. Any other shape
                        // throws, and the exception is swallowed below.
                        result = DateTime.ParseExact(runDateUtc, "yyyy-MM-dd HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                try
                {
                    // The database is closed here, before DeleteDir removes its folder below.
                    if (_dbx != null)
                    {
                        _dbx.Close();
                        Thread.Sleep(1000);
                    }
                }
                catch { }
            }

            // Runs even when the read failed, so a failed file leaves no extraction behind.
            MyUtility.DeleteDir(tmp);

            return result;
        }

        /// <summary>
        /// Reads only the top level of processFolder; subfolders are not visited. Archives found
        /// there are unpacked and walked in turn with a deeper log indent, so archives nested in
        /// archives are followed too. A failure on one file is logged and the rest continue.
        /// </summary>
        private void ProcessFolder(string processFolder, string currFolder, string indent, ref int newFileCount)
        {
            try
            {
                if (Directory.Exists(processFolder))
                {
                    foreach (string f in Directory.GetFiles(processFolder))
                    {
                        try
                        {
                            var fi = new FileInfo(f);
                            log.Write(indent + "Processing: " + fi.Name);

                            // The comparison is case-sensitive, so a file ending in .ZIP goes to
                            // ProcessFile instead.
                            if (fi.Extension == ".zip" || fi.Extension == ".hdf" || fi.Extension == ".pci" || fi.Extension == ".pcd")
                            {
                                ProcessZipFile(fi, currFolder, ref newFileCount);
                            }
                            else
                            {
                                //update single file for sds and json
                                ProcessFile(fi, currFolder, ref newFileCount);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Acts only when Work.scanFileExts holds the file's lowercased extension. Collection kinds
        /// are queued for run-date comparison, not copied. Other scan files are copied into dstDir
        /// when absent there, or overwritten when the source's last write time is later: a source
        /// at 12:00 replaces a destination at 11:00, while equal times leave it. Files with other
        /// extensions are only logged, with the default text.
        /// </summary>
        private void ProcessFile(FileInfo fi, string dstDir, ref int newFileCount)
        {
            string result = "Older or the same file";

            // here we parse for known scan file types
            if (Work.scanFileExts.Contains(fi.Extension.ToLower()))
            {
                // Joined with a backslash, so the destination is a Windows-style path.
                string dstFile = dstDir + "\\" + fi.Name;

                if (dstFile.ToLower().EndsWith(".ndf"))
                {
                    result = "NDF file";

                    // This is not enough for ndf files in Azure. We have to compare run dates
                    ndfFiles.Add(fi.FullName);
                }
                else if (dstFile.ToLower().EndsWith(".adf"))
                {
                    result = "ADF file";
                    adfFiles.Add(fi.FullName);
                }
                else if (dstFile.ToLower().EndsWith(".azdf"))
                {
                    result = "AZDF file";
                    azdfFiles.Add(fi.FullName);
                }
                else if (dstFile.ToLower().EndsWith(".aws"))
                {
                    result = "AWS file";
                    awsFiles.Add(fi.FullName);
                }
                else
                {
                    if (File.Exists(dstFile))
                    {
                        FileInfo tmpFi = new FileInfo(dstFile);
                        if (fi.LastWriteTimeUtc > tmpFi.LastWriteTimeUtc)
                        {
                            MyUtility.CopyFileWithOverwrite(fi.FullName, dstDir + "\\" + fi.Name);
                            newFileCount++;
                            result = "Newer file";
                        }
                    }
                    else
                    {
                        MyUtility.CopyFile(fi.FullName, dstFile);
                        newFileCount++;
                        result = "New file";
                    }
                }
            }

            log.Write("    " + result);
        }

        /// <summary>
        /// Hands out tmpBase\tmp0, tmp1 and so on in call order; the folder is not created here.
        /// </summary>
        private string GetNextTmpFolder()
        {

            return Path.Combine(tmpBase, "tmp" + tmpFolderId++);
        }

        /// <summary>
        /// Each archive gets its own temp folder, so same-named entries in two archives do not
        /// clash. The folder stays until the temp root is deleted, since queued collection files
        /// may point into it.
        /// </summary>
        private void ProcessZipFile(FileInfo fi, string currFolder, ref int newFileCount)
        {
            string dstDir = GetNextTmpFolder();

            try
            {
                MyUtility.DeleteDir(dstDir);
                Zip.Extract(fi.FullName, dstDir);
                ProcessFolder(dstDir, currFolder, "  ", ref newFileCount);
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Same selection as ProcessSingleFileExtension, for .aws files, with dates read by
        /// GetUtcRunDateFromS3DBForAWS. Here the winner is copied with overwrite and losing
        /// candidates are not deleted. With no current .aws and no candidates, both names are empty
        /// and nothing is copied.
        /// </summary>
        private void ProcessAwsExtension(string folder, List<string> fileList)
        {
            try
            {
                var searchExt = "*.aws";
                string logFileName = searchExt.ToUpper().Replace("*.", "");
                DateTime currRunDateUtc = new DateTime();

                log.Write("Getting latest UTC from current " + logFileName + "...");

                string tmp = GetNextTmpFolder();
                string currAwsFile = "";
                currRunDateUtc = GetUtcRunDateFromFolderForAWS(folder, tmp, ref currAwsFile);

                if (currAwsFile == "")
                {
                    log.Write("No existing current " + logFileName + " file.");
                }
                else
                {
                    log.Write("Current " + logFileName + ": " + currAwsFile);
                    log.Write("Latest Current " + logFileName + " UTC: " + currRunDateUtc.ToString());
                }

                string newestFileName = currAwsFile;

                log.Write("Comparing " + logFileName + "s to get latest...");

                foreach (string f in fileList)
                {
                    try
                    {
                        log.Write("   " + logFileName + ": " + f);
                        tmp = GetNextTmpFolder();
                        DateTime fileRunDateUtc = GetUtcRunDateFromS3DBForAWS(f, tmp);

                        log.Write("     UTC: " + fileRunDateUtc.ToString());

                        if (fileRunDateUtc > currRunDateUtc)
                        {
                            log.Write("     Newer");
                            currRunDateUtc = fileRunDateUtc;
                            newestFileName = f;
                        }
                        else
                        {
                            log.Write("     Older or the same");
                        }
                    }
                    catch { }
                }

                // A differing name means some candidate was strictly newer than the current .aws,
                // or than MinValue when there was none.
                if (currAwsFile != newestFileName)
                {
                    log.Write("Replacing current " + logFileName + " with: " + newestFileName);
                    MyUtility.FileDelete(currAwsFile);
                    FileInfo newestFileNameFi = new FileInfo(newestFileName);
                    currAwsFile = Path.Combine(folder, newestFileNameFi.Name);
                    MyUtility.CopyFileWithOverwrite(newestFileName, currAwsFile);
                }
                else
                {
                    log.Write("No new " + logFileName + " found.");
                }
            }
            catch { }
        }

        /// <summary>
        /// Works like GetUtcRunDateFromS3DB but reads the RunDateUtc column of CollectionDetails
        /// with no filter, and opens the database without a table name. Failures leave
        /// DateTime.MinValue.
        /// </summary>
        private DateTime GetUtcRunDateFromS3DBForAWS(string dbFile, string tmp)
        {
            DateTime result = new DateTime();

            SQLiteHelper.SQLiteDatabase _dbx = null;

            try
            {
                MyUtility.DeleteDir(tmp);
                string clrName = "";
                List<string> extractedFiles = NetworkDetectiveHelper.SqliteHelper.ExtractS3DB(dbFile, tmp, ref clrName);

                if (clrName != "")
                {
                    Thread.Sleep(1000);
                    clrName = Path.Combine(tmp, clrName);

                    try
                    {
                        _dbx = NetworkDetectiveHelper.SqliteHelper.OpenDatabase(clrName, "");
                        _dbx.Open();
                        string runDateUtc = "";
                        string propVal = _dbx.GetStringFromDatabase("CollectionDetails", "RunDateUtc", "", ref runDateUtc);
                        result = DateTime.ParseExact(runDateUtc, "yyyy-MM-dd HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                try
                {
                    if (_dbx != null)
                    {
                        _dbx.Close();
                        Thread.Sleep(1000);
                    }
                }
                catch { }
            }

            MyUtility.DeleteDir(tmp);

            return result;
        }

        // Won't look inside any other folders -- will check current folder only
        private DateTime GetUtcRunDateFromFolderForAWS(string folder, string tmp, ref string currAwsFile)
        {
            // The first .aws file whose read does not throw sets the baseline. With none, the
            // result stays DateTime.MinValue and currAwsFile keeps its value.
            DateTime result = new DateTime();

            try
            {
                foreach (string f in Directory.GetFiles(folder, "*.aws"))
                {
                    try
                    {
                        result = GetUtcRunDateFromS3DBForAWS(f, tmp);
                        currAwsFile = f;
                        break;
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Moves labeled downloads into the work folder workNdz. DownloadName is resolved against
        /// the downloads folder, and a failing file is skipped silently while the rest continue.
        /// </summary>
        public void ProcessLabeledFiles(string baseFolder, string workNdz, Dictionary<string, List<ScanFileMetaData>> cidFiles)
        {
            try
            {
                string downloadFolder = Path.Combine(baseFolder, downloadsFolder);
                foreach (KeyValuePair<string, List<ScanFileMetaData>> cid in cidFiles)
                {
                    try
                    {
                        foreach (ScanFileMetaData file in cid.Value)
                        {
                            try
                            {
                                // The connectors list only the files the label filter wants. Unlabeled ones
                                // reach the report through scans\current.
                                if (file.Label == "")
                                {
                                    continue;
                                }

                                string downloadFilePath = Path.Combine(downloadFolder, file.DownloadName);

                                //if file is a zip, use unpack method
                                //else just copy it into workNdz folder
                                if (file.DownloadName.ToLower().EndsWith(".zip"))
                                {
                                    Zip.Extract(downloadFilePath, workNdz);
                                }
                                else
                                {
                                    // Copied under the connector's FileName, not its DownloadName.
                                    string cidFileName = Path.Combine(workNdz, file.FileName);
                                    MyUtility.CopyFile(downloadFilePath, cidFileName);
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        // Dupes found in the collections can make reporting fail, so i cleaned up the duplicate sqlites here to prevent problems.
        public void ProcessSpecialCollectionFiles(string workNdz, string baseFolder)
        {
            try
            {
                // The temp root is created here but not cleared first, unlike in
                // ProcessDownloadedFilesWithoutLabels.
                SetTmpFolder(baseFolder);
                MyUtility.CreateDir(tmpBase, 2000);

                ndfFiles.Clear();
                adfFiles.Clear();
                azdfFiles.Clear();
                awsFiles.Clear();

                log.Write("Processing work folder for special collection file types...");

                // The lists are replaced with the work folder's own files, so the baseline and the
                // candidates come from the same folder.
                ndfFiles = Directory.GetFiles(workNdz, "*.ndf").ToList();
                adfFiles = Directory.GetFiles(workNdz, "*.adf").ToList();
                azdfFiles = Directory.GetFiles(workNdz, "*.azdf").ToList();
                awsFiles = Directory.GetFiles(workNdz, "*.aws").ToList();

                // A kind with a single file has nothing to compare and is left as it is; .aws is
                // resolved whatever its count.
                if (ndfFiles.Count > 1)
                {
                    ProcessSingleFileExtension(workNdz, ndfFiles, "*.ndf", "collectionDetails", "value", "property", false);
                }

                if (adfFiles.Count > 1)
                {
                    ProcessSingleFileExtension(workNdz, adfFiles, "*.adf", "collectionDetails", "data", "name", false);
                }

                if (azdfFiles.Count > 1)
                {
                    ProcessSingleFileExtension(workNdz, azdfFiles, "*.azdf", "collectionDetails", "value", "property", false);
                }

                ProcessAwsExtension(workNdz, awsFiles);
                MyUtility.DeleteDir(tmpBase);
            }
            catch { }
        }

        /// <summary>
        /// Builds blank-database.ndf in workNdz with Zip.AddFileToZip from the file at blankDbPath,
        /// but only when workNdz holds no .ndf at all. An existing .ndf of any name leaves the
        /// folder untouched. Errors are logged.
        /// </summary>
        public void CreateNdfIfNeeded(string workNdz, string blankDbPath)
        {
            try
            {
                if (Directory.GetFiles(workNdz, "*.ndf").Length < 1)
                {
                    log.Write("  No NDF file is detected. Copying in a blank one for reporting.");
                    // If there is no .ndf, we need to add a blank one so we can continue to process remote files later on
                    string toNdf = Path.Combine(workNdz, "blank-database.ndf");
                    Zip.AddFileToZip(toNdf, blankDbPath, "");
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
        }
    }
}
