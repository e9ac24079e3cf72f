/*
 * Waiting abstraction; Monitor pauses through it between retry attempts.
 */
namespace ComplianceMonitor
{
  public interface IDelayer
  {
    void Delay(int millisecondsDelay);
  }
}
