/*
 * A setter helper for key-value-observed Cocoa objects: it assigns the backing field only when
 * default equality says the value changed. It wraps the assignment in WillChangeValue and
 * DidChangeValue, using the caller's property name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive.Helpers;

public static class NSObjectExtensions
{
	public static TRet RaiseAndSetIfChanged<TRet>([AllowNull] this NSObject obj, [AllowNull] ref TRet backingField, [AllowNull] TRet newValue, [CallerMemberName] string? propertyName = null)
	{
		if (obj == null) throw new ArgumentNullException(nameof(obj));
		// Equal values return early, and no notifications are sent.
		if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
			return newValue;
		obj.WillChangeValue(propertyName);
		backingField = newValue;
		obj.DidChangeValue(propertyName);
		return newValue ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(TRet)} {nameof(NSObjectExtensions)}::{nameof(RaiseAndSetIfChanged)}({nameof(NSObject)},{nameof(TRet)}&,{nameof(TRet)},{nameof(String)})' is null.");
	}
}
