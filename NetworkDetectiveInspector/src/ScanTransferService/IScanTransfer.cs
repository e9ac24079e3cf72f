namespace NetworkDetectiveInspector.ScanTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ScanRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ScanRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public ScanRequest() {
        }
        
        public ScanRequest(string Id, byte[] Contents) {
            this.Id = Id;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ScanResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ScanResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public ScanResponse() {
        }
        
        public ScanResponse(string Id, byte[] Contents) {
            this.Id = Id;
            this.Contents = Contents;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ScanTransferService.IScanTransfer")]
    public interface IScanTransfer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanTransfer/GetScan", ReplyAction="http://tempuri.org/IScanTransfer/GetScanResponse")]
        ScanResponse GetScan(ScanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IScanTransfer/PutScan", ReplyAction="http://tempuri.org/IScanTransfer/PutScanResponse")]
        ScanResponse PutScan(ScanRequest request);
    }
}
