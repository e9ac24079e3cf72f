/*
 * Builds a client of the ReporterTransfer service for one backend host. The client keeps one
 * ChannelFactory and opens a new channel from it for each call. It closes the channel on success,
 * or aborts it when the call or the close throws, and then rethrows. Both operations go through
 * the same Call helper.
 */
using System;
using System.ServiceModel;
using NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces;

namespace NetworkDetectiveHelper.Service.ReporterTransfer
{
    /// <summary>
    /// Builds the Reporter's client of the ReporterTransfer service for a backend host.
    /// </summary>
    public class ReporterTransferFactory
    {
        /// <summary>A client of https://wcfHost/remotewcf/ReporterTransfer.svc (basicHttpBinding over TLS).</summary>
        public IReporterTransfer Create(string wcfHost)
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            // Byte arrays and strings up to int.MaxValue are accepted, because GetConnectorFile
            // returns a whole file's bytes in one reply.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // A request and its reply get ten minutes before the call fails with a timeout.
            binding.SendTimeout = TimeSpan.FromMinutes(10);
            return new Client(new ChannelFactory<IReporterTransfer>(binding, new EndpointAddress(string.Format("https://{0}/remotewcf/ReporterTransfer.svc", wcfHost))));
        }

        /// <summary>A new channel per call, so one failed call (a faulted channel) does not fail the later ones.</summary>
        private class Client : IReporterTransfer
        {
            private readonly ChannelFactory<IReporterTransfer> factory;

            public Client(ChannelFactory<IReporterTransfer> factory)
            {
                this.factory = factory;
            }

            /// <summary>
            /// Runs one operation on a fresh channel. On any exception the channel is aborted
            /// rather than closed, because closing a faulted channel throws again. The original
            /// exception is then rethrown unchanged.
            /// </summary>
            private T Call<T>(Func<IReporterTransfer, T> call)
            {
                IReporterTransfer channel = factory.CreateChannel();
                try
                {
                    T result = call(channel);
                    ((IClientChannel)channel).Close();
                    return result;
                }
                catch
                {
                    ((IClientChannel)channel).Abort();
                    throw;
                }
            }

            public ConnectorFile[] ListConnectorFiles(string cipher, string domain, string userName, string password, string connectorId, int daysBack)
            {
                return Call(c => c.ListConnectorFiles(cipher, domain, userName, password, connectorId, daysBack));
            }

            public byte[] GetConnectorFile(string cipher, string domain, string userName, string password, string connectorId, string label, string fileName)
            {
                return Call(c => c.GetConnectorFile(cipher, domain, userName, password, connectorId, label, fileName));
            }
        }
    }
}
