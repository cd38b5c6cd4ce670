/*
 * Incompatibility causes; None is the zero default value.
 */
namespace Amazon.CloudDrive.Services.CloudDrive;

public enum IncompatibilityReason
{
    None,
    OS,
    DotNet
}
