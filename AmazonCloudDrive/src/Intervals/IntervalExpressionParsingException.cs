/*
 * Exception that carries only a message, which it hands straight to Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Intervals {
    [ExcludeFromCodeCoverage]
    public class IntervalExpressionParsingException : Exception {
        public IntervalExpressionParsingException(string message)
            : base(message) { }
    }
}
