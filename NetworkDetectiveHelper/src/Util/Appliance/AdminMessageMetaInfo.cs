/*
 * Holds the details of one administrative notification message (its alert flags, recipients,
 * subject, send time and any send error) and turns them to and from XML bytes. MetaInfoToBytes and
 * BytesToMetaInfo use the same XmlSerializer type, so bytes from one read back with the other.
 * Neither throws: a null object, null or empty bytes, or a serializer failure gives an empty array
 * or null, and the failure message goes to the console.
 */
using System;
using System.Linq;
using Utility;
using System.Runtime.Serialization;
using System.IO;
using System.Xml.Serialization;


namespace NetworkDetectiveHelper.Util.Appliance
{
    [Serializable]
    public class AdminMessageMetaInfo
    {





        [DataMember]
        public AdminMessageAlerts MessageAlert { get; set; }
        [DataMember]
        public string Recipients { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public DateTime TimeSent { get; set; }
        [DataMember]
        public string SentError { get; set; }

        public AdminMessageMetaInfo()
        {

        }


        /// <summary>
        /// Gives a display label for the flags, checked in priority order. If both ScanFailed and
        /// ScanComplete are set, the result is "Scan Failed". With none of the three set, the
        /// generic label is returned.
        /// </summary>
        public string GetMessageAlert()
        {
            if ((MessageAlert & AdminMessageAlerts.ScanFailed) > 0)
            {
                return "Scan Failed";
            }
            else if ((MessageAlert & AdminMessageAlerts.NotificationError) > 0)
            {
                return "Notification Error";
            }
            else if ((MessageAlert & AdminMessageAlerts.ScanComplete) > 0)
            {
                return "Scan Complete";
            }
            return "Admin Message";
        }

        public static byte[] MetaInfoToBytes(AdminMessageMetaInfo metaInfo)
        {
            try
            {
                if (metaInfo == null)
                {
                    return new byte[0];
                }

                MemoryStream stream = new MemoryStream();

                XmlSerializer serializer = new XmlSerializer(typeof(AdminMessageMetaInfo));
                // XmlSerializer writes the public read/write properties, so all five properties
                // appear in the XML.
                serializer.Serialize(stream, metaInfo);

                stream.Close();

                // MemoryStream.ToArray still returns the written bytes after Close.
                return stream.ToArray();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new byte[0];
            }
        }

        public static AdminMessageMetaInfo BytesToMetaInfo(byte[] bytes)
        {
            try
            {
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }

                MemoryStream stream = new MemoryStream(bytes);


                XmlSerializer serializer = new XmlSerializer(typeof(AdminMessageMetaInfo));


                // Content that is not an AdminMessageMetaInfo gives null through the as-cast;
                // malformed XML throws and lands in the catch.
                return serializer.Deserialize(stream) as AdminMessageMetaInfo;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

        }











    }
}
