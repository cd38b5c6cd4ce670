/*
 * In DEBUG builds with a debugger attached, breaks into the debugger when a cancellation token's
 * source has been disposed, reading the source and its disposed state through non-public
 * reflection.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Threading.Tasks
{
    [ExcludeFromCodeCoverage]
    public static class CancellationTokenExtensions
    {
        [Diagnostics.Conditional("DEBUG")]
        [Diagnostics.DebuggerStepThrough]
        [Diagnostics.DebuggerNonUserCode]
        public static void BreakIfDisposed(this CancellationToken token)
        {
            if (!Diagnostics.Debugger.IsAttached)
                return;

            var tokenType = token.GetType();
            var valueField = tokenType.GetField("m_source", Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic);

            // If the field is not found or holds no source, the method returns without breaking.
            var tokenSource = valueField?.GetValue(token) as CancellationTokenSource;
            if (tokenSource == null)
                return;

            var sourceType = typeof(CancellationTokenSource);
            var disposedProperty = sourceType.GetProperty("IsDisposed", Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic);

            // If the IsDisposed property cannot be found, the value counts as disposed and the
            // debugger breaks.
            var disposed = (bool)(disposedProperty?.GetValue(tokenSource) ?? true);
            if (disposed)
                Diagnostics.Debugger.Break();
        }
    }
}
