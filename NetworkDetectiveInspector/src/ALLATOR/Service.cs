/*
 * Defines a request and a response WCF message contract with identical members. The string fields
 * and the Metadata key/value list travel as SOAP headers, and only the Contents byte array forms
 * the message body. Metadata is a plain key/value pair used inside both contracts.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ALLATOR
{
    [ServiceKnownType(typeof(Metadata))]
    [MessageContract]
    public class ConnectorResponse
    {
        [MessageHeader]
        public string Cipher { get; set; }

        [MessageHeader]
        public string Domain { get; set; }

        [MessageHeader]
        public string ConnectorId { get; set; }

        [MessageHeader]
        public string Name { get; set; }

        [MessageHeader]
        public List<Metadata> Metadata { get; set; }

        /// <summary>
        /// Contents is the single body member, so its bytes alone make up the body while every
        /// other member travels as a header.
        /// </summary>
        [MessageBodyMember]
        public byte[] Contents { get; set; }
    }

    [ServiceKnownType(typeof(Metadata))]
    [MessageContract]
    public class ConnectorRequest
    {
        [MessageHeader]
        public string Cipher { get; set; }

        [MessageHeader]
        public string Domain { get; set; }

        [MessageHeader]
        public string ConnectorId { get; set; }

        [MessageHeader]
        public string Name { get; set; }

        [MessageHeader]
        public List<Metadata> Metadata { get; set; }

        [MessageBodyMember]
        public byte[] Contents { get; set; }
    }

    /// <summary>
    /// Carries no contract attributes of its own; it is carried inside the header lists above.
    /// </summary>
    public class Metadata
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
