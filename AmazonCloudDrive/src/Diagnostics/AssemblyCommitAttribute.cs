/*
 * Assembly-level attribute that holds a commit string; the parameterless ToString shortens it to
 * at most its first eight characters.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics
{
  [AttributeUsage(AttributeTargets.Assembly)]
  public class AssemblyCommitAttribute : Attribute
  {
    public AssemblyCommitAttribute([JetBrains.Annotations.NotNull] string commit)
    {
      Commit = commit;
    }

    [JetBrains.Annotations.NotNull]
    public string Commit { get; }

    [JetBrains.Annotations.NotNull]
    public override string ToString()
    {
      return ToString(8);
    }
    public string ToString(int max)
    {
      // Math.Min keeps Substring in range: a 5-character commit with max 8 yields all 5
      // characters.
      return Commit?.Substring(0, Math.Min(Commit?.Length ?? 0, max));
    }
  }
}
