namespace NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces
{
    /// <summary>
    /// The Reporter's access to the connectors' files on the backend; its members come with issue 12.
    /// </summary>
    public interface IReporterTransfer
    {
    }
}
