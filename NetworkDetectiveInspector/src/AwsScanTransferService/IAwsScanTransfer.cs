namespace NetworkDetectiveInspector.AwsScanTransferService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AwsScanTransferService.IAwsScanTransfer")]
    public interface IAwsScanTransfer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAwsScanTransfer/GetAwsScan", ReplyAction="http://tempuri.org/IAwsScanTransfer/GetAwsScanResponse")]
        AwsScanResponse GetAwsScan(AwsScanRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAwsScanTransfer/PutAwsScan", ReplyAction="http://tempuri.org/IAwsScanTransfer/PutAwsScanResponse")]
        AwsScanResponse PutAwsScan(AwsScanRequest request);
    }
}
