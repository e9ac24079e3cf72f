namespace NetworkDetectiveInspector.AwsScanByIpTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AwsScanByIpRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AwsScanByIpRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Guid;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string IpAddress;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[][] Contents;
        
        public AwsScanByIpRequest() {
        }
        
        public AwsScanByIpRequest(string Guid, string IpAddress, byte[][] Contents) {
            this.Guid = Guid;
            this.IpAddress = IpAddress;
            this.Contents = Contents;
        }
    }
}
