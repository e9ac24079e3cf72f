namespace NetworkDetectiveInspector.LogTransferService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LogRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class LogRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string ApplianceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public LogRequest() {
        }
        
        public LogRequest(string ApplianceId, byte[] Contents) {
            this.ApplianceId = ApplianceId;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LogResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class LogResponse {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string ApplianceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public LogResponse() {
        }
        
        public LogResponse(string ApplianceId, byte[] Contents) {
            this.ApplianceId = ApplianceId;
            this.Contents = Contents;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class PutLogResponse {
        
        public PutLogResponse() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LogTransferService.ILogTransfer")]
    public interface ILogTransfer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogTransfer/GetLog", ReplyAction="http://tempuri.org/ILogTransfer/GetLogResponse")]
        LogResponse GetLog(LogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILogTransfer/PutLog", ReplyAction="http://tempuri.org/ILogTransfer/PutLogResponse")]
        PutLogResponse PutLog(LogRequest request);
    }
}
