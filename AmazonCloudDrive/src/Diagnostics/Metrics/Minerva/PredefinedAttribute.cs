/*
 * Attaches predefined keys to an enum type or field, and can be applied more than once.
 */
using System;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = true)]
	public class PredefinedAttribute : Attribute
	{
		public readonly Predefined[] Keys;

		public PredefinedAttribute(params Predefined[] keys)
		{
			if (keys is null) throw new ArgumentNullException(nameof(keys));
			// A copy, so later changes to the caller's array don't alter the attribute.
			Keys = (Predefined[])keys.Clone();
		}
	}
}
