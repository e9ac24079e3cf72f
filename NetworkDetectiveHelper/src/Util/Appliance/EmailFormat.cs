/*
 * The two formats an email can take: HTML or plain text.
 */
namespace NetworkDetectiveHelper.Util.Appliance
{
    public enum EmailFormat
    {
        Html,
        PlainText
    }
}
