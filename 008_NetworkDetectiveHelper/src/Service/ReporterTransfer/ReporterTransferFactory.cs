using System;
using NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces;

namespace NetworkDetectiveHelper.Service.ReporterTransfer
{
    /// <summary>
    /// Builds the Reporter's client of the ReporterTransfer service for a backend host. Shape only until issue 12.
    /// </summary>
    public class ReporterTransferFactory
    {
        public IReporterTransfer Create(string wcfHost)
        {
            throw new NotImplementedException("issue 12: ReporterTransferFactory.Create");
        }
    }
}
