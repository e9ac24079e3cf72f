/*
 * Holds the version string that Program prints for the -v option.
 */
using System;

namespace ComplianceMonitor
{
  public static class Version
  {
    public static string version = "2024.11.05.01";
  }
}
