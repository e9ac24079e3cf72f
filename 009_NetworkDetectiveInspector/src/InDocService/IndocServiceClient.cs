using System;

namespace NetworkDetectiveInspector.InDocService
{
    /// <summary>
    /// Client of the backend's InDoc service. Shape only until issue 12.
    /// </summary>
    public class IndocServiceClient
    {
        public IndocServiceClient(string endpointConfigurationName, string remoteAddress)
        {
            throw new NotImplementedException("issue 12: IndocServiceClient");
        }

        public void PutIndocData(ref string AccountId, ref string FileName, ref string SiteName, ref byte[] Data)
        {
            throw new NotImplementedException("issue 12: IndocServiceClient.PutIndocData");
        }
    }
}
