namespace NetworkDetectiveInspector.ScanTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ScanTransferClient : System.ServiceModel.ClientBase<IScanTransfer>, IScanTransfer {
        
        public ScanTransferClient() {
        }
        
        public ScanTransferClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ScanTransferClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ScanTransferClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ScanTransferClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ScanResponse NetworkDetectiveInspector.ScanTransferService.IScanTransfer.GetScan(ScanRequest request) {
            return base.Channel.GetScan(request);
        }
        
        public void GetScan(ref string Id, ref byte[] Contents) {
            ScanRequest inValue = new ScanRequest();
            inValue.Id = Id;
            inValue.Contents = Contents;
            ScanResponse retVal = ((NetworkDetectiveInspector.ScanTransferService.IScanTransfer)(this)).GetScan(inValue);
            Id = retVal.Id;
            Contents = retVal.Contents;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ScanResponse NetworkDetectiveInspector.ScanTransferService.IScanTransfer.PutScan(ScanRequest request) {
            return base.Channel.PutScan(request);
        }
        
        public void PutScan(ref string Id, ref byte[] Contents) {
            ScanRequest inValue = new ScanRequest();
            inValue.Id = Id;
            inValue.Contents = Contents;
            ScanResponse retVal = ((NetworkDetectiveInspector.ScanTransferService.IScanTransfer)(this)).PutScan(inValue);
            Id = retVal.Id;
            Contents = retVal.Contents;
        }
    }
}
