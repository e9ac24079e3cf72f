/*
 * Request body that Authorize serializes to obtain a token.
 */
namespace ComplianceMonitorCommunicator.DTOs
{
    public class AuthDto
    {
        public string ApplianceId { get; set; }
    }
}
