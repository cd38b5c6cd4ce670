/*
 * Supplies the weblab endpoint as a string and takes no arguments.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    public interface IWeblabEndpointsBuilder
    {
        string GetWeblabEndpoint();
    }
}
