using System;

namespace NetworkDetectiveInspector.ReporterTransferService
{
    public class GeneratedReport
    {
        public string Locale;
        public byte[] ReportBytes;
        public string ReportFileName;
    }

    public class IndocFile
    {
        public string FileName;
        public byte[] FileBytes;
    }

    /// <summary>
    /// Client of the backend's ReporterTransfer service. Shape only until issue 12.
    /// </summary>
    public class ReporterTransferClient
    {
        public void GetFile(ref string Cipher, ref string Domain, ref string FileKey, ref string Password, ref string UserName, ref byte[] Contents)
        {
            throw new NotImplementedException("issue 12: ReporterTransferClient.GetFile");
        }

        public void PutGeneratedReportsWithLocale(ref string Cipher, ref string Domain, ref GeneratedReport[] Reports, ref string S3Path, ref string Password, ref string SiteName, ref string UserName, ref byte[] Response)
        {
            throw new NotImplementedException("issue 12: ReporterTransferClient.PutGeneratedReportsWithLocale");
        }

        public void PutClientViewReportSet(ref string Cipher, ref string Domain, ref IndocFile[] Files, ref string Result, ref string Password, ref string ReportSetName, ref string SiteName, ref string UserName, ref byte[] Response)
        {
            throw new NotImplementedException("issue 12: ReporterTransferClient.PutClientViewReportSet");
        }
    }
}
