namespace NetworkDetectiveInspector.ZoneScanTransfer.svc {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ZoneScanRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ZoneScanRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public ZoneScanRequest() {
        }
        
        public ZoneScanRequest(string Id, byte[] Contents) {
            this.Id = Id;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ZoneScanResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ZoneScanResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public ZoneScanResponse() {
        }
        
        public ZoneScanResponse(string Id, byte[] Contents) {
            this.Id = Id;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ZoneScanTransferClient : System.ServiceModel.ClientBase<IZoneScanTransfer>, IZoneScanTransfer {
        
        public ZoneScanTransferClient() {
        }
        
        public ZoneScanTransferClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ZoneScanTransferClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZoneScanTransferClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ZoneScanTransferClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZoneScanResponse NetworkDetectiveInspector.ZoneScanTransfer.svc.IZoneScanTransfer.GetScan(ZoneScanRequest request) {
            return base.Channel.GetScan(request);
        }
        
        public void GetScan(ref string Id, ref byte[] Contents) {
            ZoneScanRequest inValue = new ZoneScanRequest();
            inValue.Id = Id;
            inValue.Contents = Contents;
            ZoneScanResponse retVal = ((NetworkDetectiveInspector.ZoneScanTransfer.svc.IZoneScanTransfer)(this)).GetScan(inValue);
            Id = retVal.Id;
            Contents = retVal.Contents;
        }
        
        public System.Threading.Tasks.Task<ZoneScanResponse> GetScanAsync(ZoneScanRequest request) {
            return base.Channel.GetScanAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZoneScanResponse NetworkDetectiveInspector.ZoneScanTransfer.svc.IZoneScanTransfer.PutScan(ZoneScanRequest request) {
            return base.Channel.PutScan(request);
        }
        
        public void PutScan(ref string Id, ref byte[] Contents) {
            ZoneScanRequest inValue = new ZoneScanRequest();
            inValue.Id = Id;
            inValue.Contents = Contents;
            ZoneScanResponse retVal = ((NetworkDetectiveInspector.ZoneScanTransfer.svc.IZoneScanTransfer)(this)).PutScan(inValue);
            Id = retVal.Id;
            Contents = retVal.Contents;
        }
        
        public System.Threading.Tasks.Task<ZoneScanResponse> PutScanAsync(ZoneScanRequest request) {
            return base.Channel.PutScanAsync(request);
        }
    }
}
