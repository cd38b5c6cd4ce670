/*
 * Attribute for enum types that carries a window length in seconds, stored as given.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics
{
  [AttributeUsage(AttributeTargets.Enum)]
  public class WindowedMetricAttribute : Attribute
  {
    public WindowedMetricAttribute(int windowSeconds)
    {
      WindowSeconds = windowSeconds;
    }

    public int WindowSeconds { get; }
  }
}
