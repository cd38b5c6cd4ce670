/*
 * Holds a fixed set of lower-case, dot-prefixed file extensions named IgnoredSet.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Amazon.CloudDrive.Helpers.SupportedContentTypes {
  public static class FileExtensions {
    /// <summary>
    /// The set uses the default string comparer, so lookups are case-sensitive and need the dot:
    /// ".txt" is found, while ".TXT" and "txt" are not. The field is public and the set mutable, so
    /// any code can add or remove entries at run time.
    /// </summary>
    public static readonly HashSet<String> IgnoredSet = new HashSet<String>(new[] { ".aae", ".aodl", ".arc", ".bat", ".bdjo", ".bi5", ".bib", ".blob", ".blog", ".btr", ".cache", ".cci", ".chk", ".clean", ".clpi", ".cmake", ".cof", ".conda", ".cop", ".cos", ".cot", ".cube", ".cvr", ".data", ".db", ".dcm", ".dcp", ".dmp", ".dop", ".dvcc", ".emlx", ".epub", ".ews", ".final", ".fit", ".fppl", ".frag", ".hif", ".hyb", ".ibm", ".icns", ".im4m", ".info", ".ipynb", ".itc", ".ithmb", ".kmz", ".ldb", ".lib", ".lock", ".log", ".log1", ".loggz", ".lrcat", ".lua", ".m4s", ".md", ".mesh", ".meta", ".mobi", ".modd", ".moff", ".msg", ".msk", ".mui", ".ncw", ".net", ".nib", ".nksc", ".note", ".odlgz", ".old", ".on1", ".opus", ".otf", ".p2p", ".pes", ".pfl", ".php", ".pl", ".plist", ".pm", ".ps1", ".py", ".pyc", ".pyd", ".r", ".rba", ".rbv", ".rpyc", ".scss", ".sha1", ".state", ".store", ".tax", ".temp", ".text", ".tga", ".thm", ".thumb", ".tmp", ".toml", ".ttc", ".txt", ".usage", ".vert", ".wflow", ".woff", ".xml" });
  }
}
