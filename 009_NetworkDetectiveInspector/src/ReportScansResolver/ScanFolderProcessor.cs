using System;
using System.Collections.Generic;
using ReportScansResolver.Model;
using Utility;

namespace ReportScansResolver
{
    /// <summary>
    /// Turns downloaded connector files into the site's scan folders. Shape only until issue 12.
    /// </summary>
    public class ScanFolderProcessor
    {
        public ScanFolderProcessor(string downloadsFolder, string currentFolder, string tmpFolder, Log log)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor");
        }

        public void SetTmpFolder(string baseFolder)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor.SetTmpFolder");
        }

        public int ProcessDownloadedFilesWithoutLabels(string baseFolder)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor.ProcessDownloadedFilesWithoutLabels");
        }

        public void ProcessLabeledFiles(string baseFolder, string workNdz, Dictionary<string, List<ScanFileMetaData>> files)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor.ProcessLabeledFiles");
        }

        public void ProcessSpecialCollectionFiles(string workNdz, string baseFolder)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor.ProcessSpecialCollectionFiles");
        }

        public void CreateNdfIfNeeded(string workNdz, string blankDbPath)
        {
            throw new NotImplementedException("issue 12: ScanFolderProcessor.CreateNdfIfNeeded");
        }
    }
}
