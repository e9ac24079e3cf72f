namespace NetworkDetectiveInspector.AbdsAgentTransfer {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AbdsAgentRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AbdsAgentRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string DeviceId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string FileName;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string Platform;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Contents;
        
        public AbdsAgentRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AbdsAgentTransfer.IAbdsAgentTransfer")]
    public interface IAbdsAgentTransfer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAbdsAgentTransfer/GetAbdsAgent", ReplyAction="http://tempuri.org/IAbdsAgentTransfer/GetAbdsAgentResponse")]
        AbdsAgentRequest GetAbdsAgent(AbdsAgentRequest request);
    }
    
    /// <summary>
    /// Client of the backend's ABDS agent transfer service (the binding of the named endpoint
    /// configuration, at the given address).
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AbdsAgentTransferClient : System.ServiceModel.ClientBase<IAbdsAgentTransfer>, IAbdsAgentTransfer {
        
        public AbdsAgentTransferClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        AbdsAgentRequest IAbdsAgentTransfer.GetAbdsAgent(AbdsAgentRequest request) {
            return base.Channel.GetAbdsAgent(request);
        }
        
        public void GetAbdsAgent(ref string DeviceId, ref string FileName, ref string Platform, ref byte[] Contents) {
            AbdsAgentRequest inValue = new AbdsAgentRequest();
            inValue.DeviceId = DeviceId;
            inValue.FileName = FileName;
            inValue.Platform = Platform;
            inValue.Contents = Contents;
            AbdsAgentRequest retVal = ((IAbdsAgentTransfer)(this)).GetAbdsAgent(inValue);
            DeviceId = retVal.DeviceId;
            FileName = retVal.FileName;
            Platform = retVal.Platform;
            Contents = retVal.Contents;
        }
    }
}
