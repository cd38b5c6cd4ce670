/*
 * Provides soft checks for conditions the code expects but can survive. On failure, each public
 * method calls Log, which breaks into an attached debugger and writes a warning naming the
 * caller's file, member and line. Caller attributes supply that location, so call sites pass only
 * values, a name and an optional message. No method throws on a failed check, so execution
 * continues after the call.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using static Amazon.CloudDrive.App;

namespace System
{
    /// <summary>
    /// If any of these methods fail, an Assert.Fail() is called.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerStepThrough]
    public static class Assume
    {
        [DebuggerNonUserCode]
        public static void IsNotNull(
            Object target,
            String paramName,
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")          
        {
            if (target == null)
            {
                // Passes the method's own name as the operation text and no comparison value.
                Log(filePath, memberName, lineNumber, paramName, nameof(Assume.IsNotNull), null, message);
            }
        }

        [DebuggerNonUserCode]
        public static void AreEqual<T>(
            T      target,
            T      expected, 
            String paramName,
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            // The default message is built before the comparison, so it is formatted even when the
            // check passes; for example, paramName count and expected 3 give "count should be
            // equal to 3".
            message = message ?? $"{paramName} should be equal to {expected}";
            // Equals is called on expected, so for a reference type expected must not be null,
            // while target may be.
            if (!expected.Equals(target))
            {
                // The operation text is !=, the relation found instead of the expected equality;
                // AreNotEqual logs == in the same way.
                Log(filePath, memberName, lineNumber, paramName, "!=", expected, message);
            }
        }

        [DebuggerNonUserCode]
        public static void AreNotEqual<T>(
            T      target,
            T      expected,
            String paramName,
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            message = message ?? $"{paramName} should not be equal to {expected}";
            if (expected.Equals(target))
            {
                Log(filePath, memberName, lineNumber, paramName, "==", expected, message);
            }
        }

        [DebuggerNonUserCode]
        public static void Assert(
            Boolean condition, 
            String message, 
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            if (condition)
            {
                return;
            }
            Log(filePath, memberName, lineNumber, null, null, null, message);        
        }

        [DebuggerNonUserCode]
        public static void ShouldNotHappen(
            String message, 
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            Log(filePath, memberName, lineNumber, null, null, null, message);
        }

        [DebuggerNonUserCode]
        static void Log(String filePath, String memberName, Int32 lineNumber, String paramName, String operation, Object comparison = null, String message = "")
        {
            // Stops in an attached debugger at the failure; without a debugger, only the warning
            // below is written.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            var fileName = Path.GetFileName(filePath);

            Logger.Warning("Assumption Failed: {0}:{1}:{2}, {3} {4} {5}: {6}", fileName, memberName, lineNumber, paramName, operation, comparison, message);
        }
    }
}
