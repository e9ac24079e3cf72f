/*
 * Plain record of one drive's total and available byte counts, -1 meaning unset.
 */
using Utility;

namespace NetworkDetectiveInspector.Threads.StatRunner
{
    public class Disk
    {
        public string drive = "";
        public long totalBytes = -1;
        public long availBytes = -1;
    }
}
