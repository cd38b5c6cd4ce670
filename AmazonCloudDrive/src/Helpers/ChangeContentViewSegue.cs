/*
 * Declares an empty class with no members, fields or behavior.
 */
namespace Amazon.CloudDrive.Helpers;

public class ChangeContentViewSegue
{
    
}
