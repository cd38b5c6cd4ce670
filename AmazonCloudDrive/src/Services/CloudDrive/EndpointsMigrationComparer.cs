/*
 * Compares two endpoint responses field by field and collects one mismatch flag per differing
 * field into a MigrationMatchResult, whose IsMatch is true only when no flag was added. If either
 * response is null, all nine flags are reported at once. Most string fields use exact ordinal
 * comparison, and customerExists uses plain inequality. The metadata URL goes through a URI-aware
 * check that accepts the cds "/drive/v1/" versus cdas "/drive/v2/" path as equal when everything
 * else agrees.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive;

/// <summary>
/// Pure field-level comparison between two GetEndpointsResponse values.
/// </summary>
public static class EndpointsMigrationComparer
{
    /// <summary>
    /// Whole AbsolutePath values including the trailing slash, so "/drive/v1" without it does not
    /// qualify; only cds-v1 against cdas-v2 is tolerated, not the reverse.
    /// </summary>
    private const string CdsMetadataPath = "/drive/v1/";
    private const string CdasMetadataPath = "/drive/v2/";

    public static MigrationMatchResult Compare(GetEndpointsResponse? cds, GetEndpointsResponse? cdas)
    {
        // Flags are appended in the same field order as the checks below, so the list order is
        // stable for callers.
        var mismatches = new List<Pivots.CdasMigrationMatch>();

        // A missing response on either side counts as every field differing rather than throwing,
        // so callers always get a result.
        if (cds == null || cdas == null)
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_ContentUrl);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_MetadataUrl);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_DownloadServiceUrl);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_UploadServiceUrl);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_ThumbnailServiceUrl);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_Region);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_CustomerExists);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_CountryAtSignup);
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_RetailUrl);
            return new MigrationMatchResult(mismatches);
        }

        if (!StringEquals(cds.contentUrl, cdas.contentUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_ContentUrl);
        }

        if (!MetadataUrlEquals(cds.metadataUrl, cdas.metadataUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_MetadataUrl);
        }

        if (!StringEquals(cds.downloadServiceUrl, cdas.downloadServiceUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_DownloadServiceUrl);
        }

        if (!StringEquals(cds.uploadServiceUrl, cdas.uploadServiceUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_UploadServiceUrl);
        }

        if (!StringEquals(cds.thumbnailServiceUrl, cdas.thumbnailServiceUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_ThumbnailServiceUrl);
        }

        if (!StringEquals(cds.region, cdas.region))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_Region);
        }

        if (cds.customerExists != cdas.customerExists)
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_CustomerExists);
        }

        if (!StringEquals(cds.countryAtSignup, cdas.countryAtSignup))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_CountryAtSignup);
        }

        if (!StringEquals(cds.retailUrl, cdas.retailUrl))
        {
            mismatches.Add(Pivots.CdasMigrationMatch.Mismatch_RetailUrl);
        }

        return new MigrationMatchResult(mismatches);
    }

    private static bool StringEquals(string? a, string? b)
    {
        // Ordinal means case differences count; two nulls compare equal, while null against an
        // empty string does not.
        return string.Equals(a, b, StringComparison.Ordinal);
    }

    // CDS createUrl returns metadataUrl with trailing "/drive/v1/" path.
    // CDAS getEndpoints returns metadataUrl with trailing "/drive/v2/" path.
    // That single-component difference is expected during migration and is NOT a mismatch.
    private static bool MetadataUrlEquals(string? cds, string? cdas)
    {
        // TryCreate returns false for null or relative input, which sends either of those cases to
        // the exact string fallback below.
        var aIsUri = Uri.TryCreate(cds, UriKind.Absolute, out var aUri);
        var bIsUri = Uri.TryCreate(cdas, UriKind.Absolute, out var bUri);

        if (!aIsUri || !bIsUri)
        {
            return string.Equals(cds, cdas, StringComparison.Ordinal);
        }

        bool hostPortSchemeEqual =
            string.Equals(aUri!.Scheme, bUri!.Scheme, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(aUri.Host, bUri.Host, StringComparison.OrdinalIgnoreCase) &&
            aUri.Port == bUri.Port;

        bool queryFragmentEqual =
            string.Equals(aUri.Query, bUri.Query, StringComparison.Ordinal) &&
            string.Equals(aUri.Fragment, bUri.Fragment, StringComparison.Ordinal);

        bool pathEqualOrKnownVersionDifference =
            string.Equals(aUri.AbsolutePath, bUri.AbsolutePath, StringComparison.Ordinal) ||
            (string.Equals(aUri.AbsolutePath, CdsMetadataPath, StringComparison.Ordinal) &&
             string.Equals(bUri.AbsolutePath, CdasMetadataPath, StringComparison.Ordinal));

        return hostPortSchemeEqual && queryFragmentEqual && pathEqualOrKnownVersionDifference;
    }
}

/// <summary>
/// Holds the mismatch list exactly as passed in, and IsMatch is recomputed from its count on each
/// read.
/// </summary>
public sealed class MigrationMatchResult
{
    public MigrationMatchResult(IReadOnlyList<Pivots.CdasMigrationMatch> mismatchedFields)
    {
        MismatchedFields = mismatchedFields;
    }

    public bool IsMatch => MismatchedFields.Count == 0;
    public IReadOnlyList<Pivots.CdasMigrationMatch> MismatchedFields { get; }
}
