namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Enumeration of all landing pages for the Cloud Drive Desktop Client.
    /// </summary>
    public enum CloudDriveLinkDestination
    {
        /// <summary>
        /// Members have no explicit values, so insert new destinations before Other to keep Other
        /// last.
        /// </summary>
        Drive,
        Photos,
        PhotosSPV,
        PhotosFolder,
        TermsOfUse,
        PrivacyNotice,
        ThirdPartyLicense,
        SupportedTypes,
        HelpContent,
        Feedback,
        Account,
        Other
    }
}
