/*
 * Sends a site's data to the backend's InDoc service. The account, file name and site name travel
 * as SOAP message headers and the bytes as the single body member. The reply is the same message
 * type, and PutIndocData copies each of its four fields back into the caller's ref arguments.
 */
namespace NetworkDetectiveInspector.InDocService
{
    /// <summary>PutIndocData: the site's documentation data (Portal Data.json) for the account.</summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="IndocDataMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class IndocDataMessage
    {
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string AccountId;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string FileName;
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string SiteName;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Data;
    }

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="InDocService.IIndocService")]
    public interface IIndocService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIndocService/PutIndocData", ReplyAction="http://tempuri.org/IIndocService/PutIndocDataResponse")]
        IndocDataMessage PutIndocData(IndocDataMessage request);
    }

    /// <summary>
    /// Client of the backend's InDoc service (binding from the exe.config, address given).
    /// </summary>
    public class IndocServiceClient : System.ServiceModel.ClientBase<IIndocService>
    {
        /// <summary>
        /// The endpoint name picks a client endpoint in the exe.config, which supplies the binding.
        /// remoteAddress replaces that endpoint's address.
        /// </summary>
        public IndocServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// After the call every argument holds the reply's value, so Data afterwards is what the
        /// service returned, not what was sent.
        /// </summary>
        public void PutIndocData(ref string AccountId, ref string FileName, ref string SiteName, ref byte[] Data)
        {
            IndocDataMessage retVal = base.Channel.PutIndocData(new IndocDataMessage() { AccountId = AccountId, FileName = FileName, SiteName = SiteName, Data = Data });
            AccountId = retVal.AccountId;
            FileName = retVal.FileName;
            SiteName = retVal.SiteName;
            Data = retVal.Data;
        }
    }
}
