/*
 * Benchmark row holding the stored benchmark id and its type.
 */
using System;

namespace ComplianceMonitor.Models
{
    public class BenchmarkModel
    {
        public string BenchmarkId { get; set; }
        public string Type { get; set; }
    }
}
