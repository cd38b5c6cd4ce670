/*
 * Provides argument checks that fail hard. When a check fails, each public method calls Log, which
 * breaks into an attached debugger and writes an error with the caller's file, member and line. It
 * then throws an ArgumentException, or a subtype of it, carrying the parameter name. Caller
 * attributes supply the location, so call sites pass only the value, a name and sometimes a
 * message. Each method logs before it throws, so the record exists even if the exception is
 * caught.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using static Amazon.CloudDrive.App;

// ReSharper disable once CheckNamespace
namespace System
{
    /// <summary>
    /// If any of these methods fail, an exception is thrown.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerStepThrough]
    public static class Require
    {
        [DebuggerNonUserCode]
        public static void AreEqual<T>(
            T target,
            T expected, 
            String paramName,
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            // The default message includes both values, for example "size should be equal to 4 but
            // was 3". The check calls Equals on expected, so a reference-type expected must be
            // non-null.
            message = message ?? $"{paramName} should be equal to {expected} but was {target}";
            if (!expected.Equals(target))
            {
                // No operation argument is passed, so Log's CallerMemberName fills it with this
                // method's name, AreEqual.
                Log(filePath, memberName, lineNumber, paramName, expected, message);
                throw new ArgumentException(message, paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void AreNotEqual<T>(
            T target,
            T expected,
            String paramName,
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            message = message ?? $"{paramName} should not be equal to {expected}";
            if (expected.Equals(target))
            {
                // As in AreEqual, the operation name AreNotEqual comes from Log's
                // CallerMemberName.
                Log(filePath, memberName, lineNumber, paramName, expected, message);
                throw new ArgumentException(message, paramName);
            }
        }
 
        [DebuggerNonUserCode]
        public static void IsGreaterThan<T>(
            T actual, 
            T expected, 
            String paramName, 
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "") where T: IComparable<T>
        {           
            // CompareTo must be strictly positive: with expected 0, actual 1 passes but actual 0
            // throws ArgumentOutOfRangeException.
            if (actual.CompareTo(expected) > 0)
            {
                return;
            }

            message = message ?? $"{paramName} should be greater than {expected}";
            Log(filePath, memberName, lineNumber, paramName, expected, message, nameof(IsGreaterThan));
            throw new ArgumentOutOfRangeException(paramName, message);
        }

        [DebuggerNonUserCode]
        public static void IsAssignableFrom(
            Object target, 
            Type   type, 
            String paramName, 
            String message = null,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            message = message ?? paramName + " is not of type " + type.Name;
            // Passes when target is an instance of type or of type's direct base type. It also
            // passes whenever type has no base type, as with object or an interface. A null target
            // fails unless type has no base type.
            if (!type.IsInstanceOfType(target) && type.BaseType != null && !(type.BaseType.IsInstanceOfType(target)))
            {
                Log(filePath, memberName, lineNumber, paramName, type.Name, message, nameof(IsAssignableFrom));
                throw new ArgumentException(message, paramName);
            }
        }

        /// <summary>
        /// Obsolete with error set to true, so any call to this method is a compile error.
        /// </summary>
        [DebuggerNonUserCode]
        [Obsolete("This is now handled by NullGuard.Fody", true)]
        public static void IsNotNull(
            Object target, 
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            if (target == null)
            {
                // Logs an empty message and no comparison value; the method name passed explicitly
                // becomes the operation text.
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(IsNotNull));
                throw new ArgumentNullException(paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void IsNull(
            Object target, 
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            if (target != null)
            {
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(IsNull));
                throw new ArgumentException(@"Expected null parameter: " + paramName, paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void IsNullOrEmpty(
            String target,
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            // Throws when target has any characters; null and "" both pass.
            if (!String.IsNullOrEmpty(target))
            {
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(IsNullOrEmpty));
                throw new ArgumentException(@"Expected null parameter: " + paramName, paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void IsNotNullOrEmpty(
            String target,
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            var message = paramName + @" should be a non empty string";

            // Null and "" fail, but whitespace such as " " passes here, unlike in
            // IsNotNullOrWhiteSpace below.
            if (String.IsNullOrEmpty(target))
            {
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(IsNotNullOrEmpty));
                throw new ArgumentException(message, paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void IsNotNullOrWhiteSpace(
            String target,
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            var message = paramName + @" should be a non empty string";
            // Rejects null, "" and strings made only of whitespace, such as a tab followed by a
            // space.
            if (String.IsNullOrWhiteSpace(target))
            {
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(IsNotNullOrWhiteSpace));
                throw new ArgumentException(message, paramName);
            }
        }

        [DebuggerNonUserCode]
        public static void HasOneOrMoreItems<T>(
            IEnumerable<T> collection,
            String paramName,
            [CallerMemberName]  String memberName = "",
            [CallerLineNumber]  Int32 lineNumber  = 0,
            [CallerFilePath]    String filePath   = "")
        {
            var message = paramName + @" should have 1 or more items in the collection.";
            // Any stops at the first item, so a lazy sequence is only started, not fully
            // enumerated. A null collection makes Any throw ArgumentNullException before any
            // logging.
            if (!collection.Any())
            {
                Log(filePath, memberName, lineNumber, paramName, null, "", nameof(HasOneOrMoreItems));
                throw new ArgumentOutOfRangeException(paramName, message);
            }
        }

        [DebuggerNonUserCode]
        static void Log(String filePath, String memberName, Int32 lineNumber, String paramName, Object comparison = null, String message = "", [CallerMemberName] String operation = "")
        {
            // Breaks into an attached debugger before logging, so the failure can be inspected at
            // the call; the caller throws afterwards.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            var fileName = Path.GetFileName(filePath);

            // Logged as an error, where Assume logs a warning; the positional placeholders take
            // the arguments in order from file name to message.
            Logger.Error("Requirement Failed: {0}:{1}:{2}, {3} {4} {5}: {6}", fileName, memberName, lineNumber, paramName, operation, comparison, message);
        }
    }
}
