/*
 * Describes an account as a read-only JSON contract: storage quota and usage, plan and benefit
 * flags, a subscription, status and display texts, plus one method tied to the last-updated
 * timestamp. Opt-in serialization means only members marked [JsonProperty] are written.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using IReadOnlyList = System.Collections.Generic.IReadOnlyList<string>;

namespace Amazon.CloudDrive
{
	[JsonObject(MemberSerialization.OptIn)]
	public interface
		IAccountInfo
	{
		[JsonProperty]
		long Quota { get; }

		[JsonProperty]
		long Available { get; }

		[JsonProperty]
		string AccountName { get; }

		[JsonProperty]
		string AvatarPath { get; }

		[JsonProperty]
		bool RecognitionEnabled { get; }

		[JsonProperty]
		bool HasUnlimitedPhotos { get; }

		[JsonProperty]
		bool IsUnlimitedPhotosFeatureEnabled { get; }

		[JsonProperty]
		bool HasPrimeBenefit { get; }

		[JsonProperty]
		bool HasUnlimitedEverything { get; }

		[JsonProperty]
		IReadOnlyList<Benefit> Benefits { get; }

		/// <summary>
		/// Plans uses this file's alias, so it is a list of strings, while Benefits above is a
		/// generic list of Benefit.
		/// </summary>
		[JsonProperty]
		IReadOnlyList Plans { get; }

		[JsonProperty]
		long UsedQuota { get; }

		[JsonProperty]
		bool IsOverQuota { get; }

		[JsonProperty]
		bool IsNearQuota { get; }

		[JsonProperty]
		bool ShouldShowUpgradeOption { get; }

		[JsonProperty]
		Subscription Subscription { get; }

		[JsonProperty]
		DateTimeOffset? AccountInfoLastUpdated { get; }

		[JsonProperty]
		string AccountHyperLinkText { get; }

		[JsonProperty]
		string QuotaLastUpdatedText { get; }

		[JsonProperty]
		string StorageHelpText { get; }

		[JsonProperty]
		string StorageHelpSubTextHyperLinkText { get; }

		[JsonProperty]
		AccountInfoStatus Status { get; }

		void UpdateAccountInfoLastUpdated();

		/// <summary>
		/// HasPlans and the two members below carry no [JsonProperty], so opt-in serialization
		/// leaves them out.
		/// </summary>
		bool HasPlans { get; }

		UsageByTypesInfo UsageByTypesInfo { get; }

		DateTimeOffset? LastUsageInfoCalculated { get; }
	}
}
