using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces
{
    /// <summary>
    /// The Reporter's access to the connectors' files on the backend's ReporterTransfer service:
    /// what a connector holds (within daysBack days) and one file's bytes.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ReporterTransfer.IReporterTransfer")]
    public interface IReporterTransfer
    {
        [OperationContract(Action = "http://tempuri.org/IReporterTransfer/ListConnectorFiles", ReplyAction = "*")]
        ConnectorFile[] ListConnectorFiles(string cipher, string domain, string userName, string password, string connectorId, int daysBack);

        [OperationContract(Action = "http://tempuri.org/IReporterTransfer/GetConnectorFile", ReplyAction = "*")]
        byte[] GetConnectorFile(string cipher, string domain, string userName, string password, string connectorId, string label, string fileName);
    }

    /// <summary>One file a connector holds; Label is "" for an unlabeled file.</summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    public class ConnectorFile
    {
        [DataMember]
        public string FileName;

        [DataMember]
        public string Label;

        [DataMember]
        public DateTime LastModifiedUtc;
    }
}
