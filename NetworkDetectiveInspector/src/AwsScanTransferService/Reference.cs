namespace NetworkDetectiveInspector.AwsScanTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AwsScanRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AwsScanRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Guid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[][] Contents;
        
        public AwsScanRequest() {
        }
        
        public AwsScanRequest(string Guid, byte[][] Contents) {
            this.Guid = Guid;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AwsScanResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AwsScanResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Guid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[][] Contents;
        
        public AwsScanResponse() {
        }
        
        public AwsScanResponse(string Guid, byte[][] Contents) {
            this.Guid = Guid;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AwsScanTransferClient : System.ServiceModel.ClientBase<IAwsScanTransfer>, IAwsScanTransfer {
        
        public AwsScanTransferClient() {
        }
        
        public AwsScanTransferClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AwsScanTransferClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AwsScanTransferClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AwsScanTransferClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AwsScanResponse NetworkDetectiveInspector.AwsScanTransferService.IAwsScanTransfer.GetAwsScan(AwsScanRequest request) {
            return base.Channel.GetAwsScan(request);
        }
        
        public void GetAwsScan(ref string Guid, ref byte[][] Contents) {
            AwsScanRequest inValue = new AwsScanRequest();
            inValue.Guid = Guid;
            inValue.Contents = Contents;
            AwsScanResponse retVal = ((NetworkDetectiveInspector.AwsScanTransferService.IAwsScanTransfer)(this)).GetAwsScan(inValue);
            Guid = retVal.Guid;
            Contents = retVal.Contents;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AwsScanResponse NetworkDetectiveInspector.AwsScanTransferService.IAwsScanTransfer.PutAwsScan(AwsScanRequest request) {
            return base.Channel.PutAwsScan(request);
        }
        
        public void PutAwsScan(ref string Guid, ref byte[][] Contents) {
            AwsScanRequest inValue = new AwsScanRequest();
            inValue.Guid = Guid;
            inValue.Contents = Contents;
            AwsScanResponse retVal = ((NetworkDetectiveInspector.AwsScanTransferService.IAwsScanTransfer)(this)).PutAwsScan(inValue);
            Guid = retVal.Guid;
            Contents = retVal.Contents;
        }
    }
}
