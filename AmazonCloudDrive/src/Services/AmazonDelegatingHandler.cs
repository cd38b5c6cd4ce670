using System.Net.Http;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Wraps the handler T so that clients can be built over a chain that ends in it.
    /// </summary>
    public class AmazonDelegatingHandler<T> : DelegatingHandler where T : HttpMessageHandler
    {
        public AmazonDelegatingHandler(T innerHandler) : base(innerHandler)
        {
        }
    }
}
