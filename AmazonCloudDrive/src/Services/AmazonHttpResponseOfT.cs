namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A response that carries the parsed body (Data) or, for downloads, the open content stream
    /// (Response).
    /// </summary>
    public class AmazonHttpResponse<T> : AmazonHttpResponse
    {
        public T Data { get; set; }

        public T Response
        {
            get => Data;
            set => Data = value;
        }

        /// <summary>
        /// The body of the response, or default when there is no response.
        /// </summary>
        public static implicit operator T(AmazonHttpResponse<T> response)
        {
            return response == null ? default : response.Data;
        }
    }
}
