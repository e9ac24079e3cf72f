/*
 * Declares the WCF contract and client for the ReporterTransfer service. GetFile fetches a file by
 * key, and the two Put operations upload generated reports or a client-view report set. Each
 * operation exchanges a wrapped message contract: credentials, cipher, domain and names travel as
 * SOAP headers, and the payload travels in the body. ReporterTransferClient flattens each message
 * into ref parameters. It builds the request from the caller's values, sends it over the
 * ClientBase channel, then overwrites every ref argument with the matching field of the reply.
 */
namespace NetworkDetectiveInspector.ReporterTransferService
{
    /// <summary>
    /// No member sets an Order, so DataContractSerializer writes them alphabetically: Locale,
    /// ReportBytes, ReportFileName.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GeneratedReport
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Locale;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ReportBytes;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReportFileName;
    }

    /// <summary>
    /// With no Order set, members are written alphabetically, so FileBytes goes before FileName on
    /// the wire.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class IndocFile
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] FileBytes;
    }

    /// <summary>GetFile: the credentials and the file's key in the headers, its bytes in the body.</summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="FileMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class FileMessage
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Cipher;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Domain;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string FileKey;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Password;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string UserName;
        /// <summary>
        /// The only body member. It is sent with whatever the caller passes, and the reply's value
        /// comes back through the client's ref argument.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
    }

    /// <summary>PutGeneratedReportsWithLocale: the site's reports for the portal; the reply names where they went.</summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GeneratedReportsMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GeneratedReportsMessage
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Cipher;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Domain;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string S3Path;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Password;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string SiteName;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string UserName;
        /// <summary>
        /// Order fixes the body sequence: Reports first, then Response. Both sides must agree on
        /// it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public GeneratedReport[] Reports;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public byte[] Response;
    }

    /// <summary>PutClientViewReportSet: files of a report set for the client portal.</summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="ClientViewReportSetMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ClientViewReportSetMessage
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Cipher;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Domain;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Result;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Password;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string ReportSetName;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string SiteName;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string UserName;
        /// <summary>
        /// Order fixes the body sequence: Files first, then Response.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public IndocFile[] Files;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public byte[] Response;
    }

    /// <summary>
    /// ConfigurationName ties this contract to the contract named in the endpoint configuration.
    /// The Action and ReplyAction strings below must be the ones the service expects, or calls will
    /// not reach the operation.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ReporterTransferService.IReporterTransfer")]
    public interface IReporterTransfer
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReporterTransfer/GetFile", ReplyAction="http://tempuri.org/IReporterTransfer/GetFileResponse")]
        FileMessage GetFile(FileMessage request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReporterTransfer/PutGeneratedReportsWithLocale", ReplyAction="http://tempuri.org/IReporterTransfer/PutGeneratedReportsWithLocaleResponse")]
        GeneratedReportsMessage PutGeneratedReportsWithLocale(GeneratedReportsMessage request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReporterTransfer/PutClientViewReportSet", ReplyAction="http://tempuri.org/IReporterTransfer/PutClientViewReportSetResponse")]
        ClientViewReportSetMessage PutClientViewReportSet(ClientViewReportSetMessage request);
    }

    /// <summary>
    /// Client of the backend's ReporterTransfer service; its endpoint is the exe.config's BasicHttpBinding_IReporterTransfer.
    /// </summary>
    public class ReporterTransferClient : System.ServiceModel.ClientBase<IReporterTransfer>
    {
        /// <summary>
        /// The channel behind base.Channel is created by ClientBase on first use, not here.
        /// </summary>
        public ReporterTransferClient()
        {
        }

        /// <summary>
        /// Copies the six ref values into a FileMessage and sends it. Every field of the reply is
        /// then written back into the ref arguments, so a null Contents going in comes back holding
        /// whatever the service put in the body.
        /// </summary>
        public void GetFile(ref string Cipher, ref string Domain, ref string FileKey, ref string Password, ref string UserName, ref byte[] Contents)
        {
            FileMessage retVal = base.Channel.GetFile(new FileMessage() { Cipher = Cipher, Domain = Domain, FileKey = FileKey, Password = Password, UserName = UserName, Contents = Contents });
            Cipher = retVal.Cipher;
            Domain = retVal.Domain;
            FileKey = retVal.FileKey;
            Password = retVal.Password;
            UserName = retVal.UserName;
            Contents = retVal.Contents;
        }

        /// <summary>
        /// Same round trip for reports. Reports and Response go out in the body, and on return
        /// every ref argument, including Reports, S3Path and Response, holds the service's value.
        /// </summary>
        public void PutGeneratedReportsWithLocale(ref string Cipher, ref string Domain, ref GeneratedReport[] Reports, ref string S3Path, ref string Password, ref string SiteName, ref string UserName, ref byte[] Response)
        {
            GeneratedReportsMessage retVal = base.Channel.PutGeneratedReportsWithLocale(new GeneratedReportsMessage() { Cipher = Cipher, Domain = Domain, Reports = Reports, S3Path = S3Path, Password = Password, SiteName = SiteName, UserName = UserName, Response = Response });
            Cipher = retVal.Cipher;
            Domain = retVal.Domain;
            Reports = retVal.Reports;
            S3Path = retVal.S3Path;
            Password = retVal.Password;
            SiteName = retVal.SiteName;
            UserName = retVal.UserName;
            Response = retVal.Response;
        }

        /// <summary>
        /// Same pattern for a client-view report set. Files and Result are overwritten too, so the
        /// caller's array is replaced by the one in the reply.
        /// </summary>
        public void PutClientViewReportSet(ref string Cipher, ref string Domain, ref IndocFile[] Files, ref string Result, ref string Password, ref string ReportSetName, ref string SiteName, ref string UserName, ref byte[] Response)
        {
            ClientViewReportSetMessage retVal = base.Channel.PutClientViewReportSet(new ClientViewReportSetMessage() { Cipher = Cipher, Domain = Domain, Files = Files, Result = Result, Password = Password, ReportSetName = ReportSetName, SiteName = SiteName, UserName = UserName, Response = Response });
            Cipher = retVal.Cipher;
            Domain = retVal.Domain;
            Files = retVal.Files;
            Result = retVal.Result;
            Password = retVal.Password;
            ReportSetName = retVal.ReportSetName;
            SiteName = retVal.SiteName;
            UserName = retVal.UserName;
            Response = retVal.Response;
        }
    }
}
