/*
 * Holds one subscription's details: the plan, id, marketplace and status strings, the auto-renew
 * and open-problems flags, the start, status and contract-end dates, and the billing and contract
 * period numbers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Subscription
    {
        public Subscription()
        {
        }

        public bool autoRenewEnabled { get; set; }
        public DateTimeOffset statusStartDate { get; set; }
        public string planId { get; set; }
        public string baseCurrencyCode { get; set; }
        public bool hasOpenProblems { get; set; }
        public string subscriptionId { get; set; }
        public DateTimeOffset contractEndDate { get; set; }
        public DateTimeOffset subscriptionStartDate { get; set; }
        /// <summary>
        /// The next bill amount is a float, so large or fractional amounts may lose precision.
        /// </summary>
        public float nextBillAmount { get; set; }
        public int currentBillingPeriod { get; set; }
        public int currentContractPeriod { get; set; }
        public string marketplaceId { get; set; }
        public string status { get; set; }
    }
}
