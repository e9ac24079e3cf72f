using System;
using System.Globalization;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// A collection file with the run date read from it ("yyyy-MM-dd HH:mm:ss", UTC).
    /// </summary>
    public class DataFile
    {
        public string filePath = "";
        public DateTime utcDateTime;

        public DataFile(string filePath, string runDateUtcText)
        {
            this.filePath = filePath;
            this.utcDateTime = DateTime.ParseExact(runDateUtcText.Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
