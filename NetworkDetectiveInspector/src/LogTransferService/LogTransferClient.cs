namespace NetworkDetectiveInspector.LogTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LogTransferClient : System.ServiceModel.ClientBase<ILogTransfer>, ILogTransfer {
        
        public LogTransferClient() {
        }
        
        public LogTransferClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LogTransferClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LogTransferClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LogTransferClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LogResponse NetworkDetectiveInspector.LogTransferService.ILogTransfer.GetLog(LogRequest request) {
            return base.Channel.GetLog(request);
        }
        
        public void GetLog(ref string ApplianceId, ref byte[] Contents) {
            LogRequest inValue = new LogRequest();
            inValue.ApplianceId = ApplianceId;
            inValue.Contents = Contents;
            LogResponse retVal = ((NetworkDetectiveInspector.LogTransferService.ILogTransfer)(this)).GetLog(inValue);
            ApplianceId = retVal.ApplianceId;
            Contents = retVal.Contents;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PutLogResponse NetworkDetectiveInspector.LogTransferService.ILogTransfer.PutLog(LogRequest request) {
            return base.Channel.PutLog(request);
        }
        
        public void PutLog(string ApplianceId, byte[] Contents) {
            LogRequest inValue = new LogRequest();
            inValue.ApplianceId = ApplianceId;
            inValue.Contents = Contents;
            PutLogResponse retVal = ((NetworkDetectiveInspector.LogTransferService.ILogTransfer)(this)).PutLog(inValue);
        }
    }
}
