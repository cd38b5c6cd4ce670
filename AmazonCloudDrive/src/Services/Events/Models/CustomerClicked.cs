/*
 * Which control a customer clicked: pause or resume.
 */
namespace Amazon.CloudDrive.Services.Events.Models;

public enum CustomerClicked
{
    Pause,
    Resume
}
