namespace NetworkDetectiveInspector.com.evlatro.go {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SOAP client of the backend's fmit_na_ws web service. Its address is a setting (Work.config.fmitNaWsUrl).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="fmit_na_wsSoap", Namespace="http://go.evlatro.com/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    public partial class fmit_na_ws : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public fmit_na_ws() {
            this.Url = Work.config.fmitNaWsUrl;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetNextInternalScan2", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Command[] GetNextInternalScan2(string cipher, string domain, string deviceId, string registrationCode) {
            object[] results = this.Invoke("GetNextInternalScan2", new object[] {cipher, domain, deviceId, registrationCode});
            return ((Command[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/CanConnect", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CanConnect() {
            object[] results = this.Invoke("CanConnect", new object[] {});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetRequestorIp", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRequestorIp() {
            object[] results = this.Invoke("GetRequestorIp", new object[] {});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetApplianceKey", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetApplianceKey(string deviceId) {
            object[] results = this.Invoke("GetApplianceKey", new object[] {deviceId});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/SetApplianceLicenseSuccess", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetApplianceLicenseSuccess(string deviceId, bool success) {
            this.Invoke("SetApplianceLicenseSuccess", new object[] {deviceId, success});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/SetInternalScan", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetInternalScan(Scan scan, string deviceId) {
            this.Invoke("SetInternalScan", new object[] {scan, deviceId});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/SetInternalScanStatus", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetInternalScanStatus(int id, string status) {
            this.Invoke("SetInternalScanStatus", new object[] {id, status});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/SetApplianceStats", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetApplianceStats(string cipher, string domain, string deviceId, string stats) {
            this.Invoke("SetApplianceStats", new object[] {cipher, domain, deviceId, stats});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetAbdsSite", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAbdsSite(string cipher, string domain, string deviceId) {
            object[] results = this.Invoke("GetAbdsSite", new object[] {cipher, domain, deviceId});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/CloseAbdsScan", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CloseAbdsScan(string cipher, string domain, string abdsScanId, string deviceId) {
            object[] results = this.Invoke("CloseAbdsScan", new object[] {cipher, domain, abdsScanId, deviceId});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetAbdsScan", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAbdsScan(string cipher, string domain, string abdsScanId, string deviceId) {
            object[] results = this.Invoke("GetAbdsScan", new object[] {cipher, domain, abdsScanId, deviceId});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetSmclientInfo", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSmclientInfo(string cipher, string domain, string deviceId, string environment) {
            object[] results = this.Invoke("GetSmclientInfo", new object[] {cipher, domain, deviceId, environment});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/Audit2", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Audit2(string accountId, string deviceId, string src, string msg, string details) {
            this.Invoke("Audit2", new object[] {accountId, deviceId, src, msg, details});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetScanFileKeysForReporter", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetScanFileKeysForReporter(string cipher, string domain, string user, string pwd, string siteName) {
            object[] results = this.Invoke("GetScanFileKeysForReporter", new object[] {cipher, domain, user, pwd, siteName});
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://go.evlatro.com/GetFormFileKeysForReporter", RequestNamespace="http://go.evlatro.com/", ResponseNamespace="http://go.evlatro.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetFormFileKeysForReporter(string cipher, string domain, string user, string pwd, string siteName) {
            object[] results = this.Invoke("GetFormFileKeysForReporter", new object[] {cipher, domain, user, pwd, siteName});
            return ((string[])(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://go.evlatro.com/")]
    public partial class Command {
        
        public string CommandId { get; set; }
        
        public string Opcode { get; set; }
        
        public string SiteName { get; set; }
        
        public NV[] Parameters { get; set; }
        
        public SiteParameter[] SiteParameters { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://go.evlatro.com/")]
    public partial class NV {
        
        public string N { get; set; }
        
        public string V { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://go.evlatro.com/")]
    public partial class SiteParameter {
        
        public string Name { get; set; }
        
        public string Value { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://go.evlatro.com/")]
    public partial class Scan {
        
        public string AccountId { get; set; }
        
        public byte[] BinaryResults { get; set; }
        
        public string EmailAddress { get; set; }
        
        public System.DateTime EndDate { get; set; }
        
        public string Guid { get; set; }
        
        public int Id { get; set; }
        
        public string Nmap { get; set; }
        
        public int Priority { get; set; }
        
        public System.DateTime RequestDate { get; set; }
        
        public long ResultLength { get; set; }
        
        public string Results { get; set; }
        
        public int RunCount { get; set; }
        
        public string ServerId { get; set; }
        
        public System.DateTime StartDate { get; set; }
        
        public string Status { get; set; }
        
        public string Targets { get; set; }
        
        public string Type { get; set; }
    }
}
