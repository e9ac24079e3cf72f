namespace NetworkDetectiveInspector.ZoneScanTransfer.svc {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ZoneScanTransfer.svc.IZoneScanTransfer")]
    public interface IZoneScanTransfer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneScanTransfer/GetScan", ReplyAction="http://tempuri.org/IZoneScanTransfer/GetScanResponse")]
        ZoneScanResponse GetScan(ZoneScanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneScanTransfer/GetScan", ReplyAction="http://tempuri.org/IZoneScanTransfer/GetScanResponse")]
        System.Threading.Tasks.Task<ZoneScanResponse> GetScanAsync(ZoneScanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneScanTransfer/PutScan", ReplyAction="http://tempuri.org/IZoneScanTransfer/PutScanResponse")]
        ZoneScanResponse PutScan(ZoneScanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IZoneScanTransfer/PutScan", ReplyAction="http://tempuri.org/IZoneScanTransfer/PutScanResponse")]
        System.Threading.Tasks.Task<ZoneScanResponse> PutScanAsync(ZoneScanRequest request);
    }
}
