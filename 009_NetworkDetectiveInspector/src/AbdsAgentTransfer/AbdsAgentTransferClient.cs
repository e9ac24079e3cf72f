using System;

namespace NetworkDetectiveInspector.AbdsAgentTransfer
{
    /// <summary>
    /// Client of the backend's ABDS agent transfer service. Shape only until issue 10.
    /// </summary>
    public class AbdsAgentTransferClient
    {
        public AbdsAgentTransferClient(string endpointConfigurationName, string remoteAddress)
        {
            throw new NotImplementedException("issue 10: AbdsAgentTransferClient");
        }

        public void GetAbdsAgent(ref string DeviceId, ref string FileName, ref string Platform, ref byte[] Contents)
        {
            throw new NotImplementedException("issue 10: AbdsAgentTransferClient.GetAbdsAgent");
        }
    }
}
