namespace NetworkDetectiveInspector.com.evlatro.go2 {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://go.evlatro.com/")]
    public partial class NV {
        
        public string N { get; set; }
        
        public string V { get; set; }
    }
}
