namespace NetworkDetectiveInspector.SendEmailService.svc {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendEmailResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class SendEmailResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string Result;
        
        public SendEmailResponse() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SendEmailService.svc.ISendEmail")]
    public interface ISendEmail {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISendEmail/SendEmail", ReplyAction="http://tempuri.org/ISendEmail/SendEmailResponse")]
        SendEmailResponse SendEmail(SendEmailRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SendEmailClient : System.ServiceModel.ClientBase<ISendEmail>, ISendEmail {
        
        public SendEmailClient() {
        }
        
        public SendEmailResponse SendEmail(SendEmailRequest request) {
            return base.Channel.SendEmail(request);
        }
    }
}
