// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the status of a call to the device-registration service.
using System.Net;

namespace Amazon.Auth.Map.Services.Panda
{
    public interface IPandaHttpResponse
    {
        HttpStatusCode StatusCode { get; set; }

        bool IsSuccessStatusCode { get; }

        string Error { get; set; }

        string ErrorType { get; set; }

        string ErrorDetails { get; set; }
    }
}
