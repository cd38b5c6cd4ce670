namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Names the null-return check that event helpers report in their exception messages.
    /// </summary>
    internal static class NullGuardExtensions
    {
        public const string ReturnValueIsNull = nameof(ReturnValueIsNull);
    }
}
