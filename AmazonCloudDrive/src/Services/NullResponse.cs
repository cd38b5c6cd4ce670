namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The body type of calls whose answer carries nothing the client reads.
    /// </summary>
    public class NullResponse
    {
    }
}
