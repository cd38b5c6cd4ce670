namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Weblab domain options for configuring the client.
    /// </summary>
    public enum AmazonWeblabDomain : byte
    {
        /// <summary>
        /// Production domain.
        /// </summary>
        Prod = 0,

        /// <summary>
        /// Pilot domain.
        /// </summary>
        Pilot = 1,

        /// <summary>
        /// Test domain.
        /// </summary>
        Test = 2,
    }
}
