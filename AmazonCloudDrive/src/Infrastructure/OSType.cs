/*
 * Operating system kinds with fixed values 0 to 2, including Test.
 */
namespace Amazon.CloudDrive.Infrastructure;

public enum OSType
{
    Windows = 0,
    Mac = 1,
    Test = 2
}
