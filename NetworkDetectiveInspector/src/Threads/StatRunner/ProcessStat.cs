/*
 * Plain record of one process's name, id, CPU and memory figures and its CPU performance counter;
 * numeric fields start at -1.
 */
using System.Diagnostics;

namespace NetworkDetectiveInspector.Threads.StatRunner
{
    public class ProcessStat
    {
        public string name = "";
        public int id = -1;
        public double cpu = -1;
        public long mem = -1;
        public PerformanceCounter cpuCounter = null;
    }
}
