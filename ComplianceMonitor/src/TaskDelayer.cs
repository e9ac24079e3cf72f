/*
 * Blocks the calling thread for the given milliseconds through Task.Delay.
 */
using System.Threading.Tasks;

namespace ComplianceMonitor
{
  class TaskDelayer : IDelayer
  {
    public void Delay(int millisecondsDelay)
    {
      Task.Delay(millisecondsDelay).Wait();
    }
  }
}
