namespace NetworkDetectiveInspector.SendEmailService.svc {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendEmailRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class SendEmailRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string To;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] Attachment;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string AttachmentName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string Bcc;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string Body;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public string Cc;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public string From;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public string FromDisplayName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=7)]
        public string Subject;
        
        public SendEmailRequest() {
        }
        
        public SendEmailRequest(string To, byte[] Attachment, string AttachmentName, string Bcc, string Body, string Cc, string From, string FromDisplayName, string Subject) {
            this.To = To;
            this.Attachment = Attachment;
            this.AttachmentName = AttachmentName;
            this.Bcc = Bcc;
            this.Body = Body;
            this.Cc = Cc;
            this.From = From;
            this.FromDisplayName = FromDisplayName;
            this.Subject = Subject;
        }
    }
}
