// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a failed device-registration call raised as an exception; it keeps the response.
using System;
using System.Net;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaHttpResponseException : Exception, IPandaHttpResponse
    {
        public PandaHttpResponseException(IPandaHttpResponse response)
            : base($"Panda call failed: {(int)response.StatusCode} {response.ErrorType} {response.Error}")
        {
            Response = response;
        }

        public IPandaHttpResponse Response { get; }

        public HttpStatusCode StatusCode { get => Response.StatusCode; set => Response.StatusCode = value; }

        public bool IsSuccessStatusCode => Response.IsSuccessStatusCode;

        public string Error { get => Response.Error; set => Response.Error = value; }

        public string ErrorType { get => Response.ErrorType; set => Response.ErrorType = value; }

        public string ErrorDetails { get => Response.ErrorDetails; set => Response.ErrorDetails = value; }
    }
}
