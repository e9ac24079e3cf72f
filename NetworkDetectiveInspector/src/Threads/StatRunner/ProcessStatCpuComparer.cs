/*
 * Orders process stats by CPU, highest first, and breaks ties by name, so the busiest process
 * sorts to the front.
 */
using System.Collections.Generic;

namespace NetworkDetectiveInspector.Threads.StatRunner
{
    class ProcessStatCpuComparer : IComparer<ProcessStat>
    {
        public int Compare(ProcessStat x, ProcessStat y)
        {
            try
            {
                if (x.cpu > y.cpu)
                {
                    return -1;
                }
                if (x.cpu < y.cpu)
                {
                    return 1;
                }
                return string.Compare(x.name, y.name);
            }
            catch { }
            // Reached only when a comparison throws, for example on a null argument, and then
            // treats the pair as equal.
            return 0;
        }
    }
}
