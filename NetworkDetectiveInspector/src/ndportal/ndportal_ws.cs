namespace NetworkDetectiveInspector.ndportal {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SOAP client of the backend's ndportal_ws web service. Its address is a setting (Work.config.ndPortalWsUrl).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ndportal_wsSoap", Namespace="http://ndportal.evlatro.com/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    public partial class ndportal_ws : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ndportal_ws() {
            this.Url = Work.config.ndPortalWsUrl;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ndportal.evlatro.com/AddAdminEvent", RequestNamespace="http://ndportal.evlatro.com/", ResponseNamespace="http://ndportal.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AddAdminEvent(string siteName, string deviceId, string src, string msg, string details, bool useStaging, bool useDev) {
            this.Invoke("AddAdminEvent", new object[] {siteName, deviceId, src, msg, details, useStaging, useDev});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ndportal.evlatro.com/AddAdminEvent2", RequestNamespace="http://ndportal.evlatro.com/", ResponseNamespace="http://ndportal.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AddAdminEvent2(string accountId, string siteName, string src, string msg, string details) {
            this.Invoke("AddAdminEvent2", new object[] {accountId, siteName, src, msg, details});
        }
    }
}
