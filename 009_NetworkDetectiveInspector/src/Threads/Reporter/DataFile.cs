using System;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// A collection file with the run date read from it. Shape only until issue 12.
    /// </summary>
    public class DataFile
    {
        public string filePath = "";
        public DateTime utcDateTime;

        public DataFile(string filePath, string runDateUtcText)
        {
            throw new NotImplementedException("issue 12: DataFile");
        }
    }
}
