/*
 * Both methods throw ArgumentNullException for null arguments and, past those checks, do nothing
 * else.
 */
using System;
using System.Collections;

namespace Amazon.CloudDrive.UI
{
	public class BindingOperations : IBindingOperations
	{
		public void EnableCollectionSynchronization(IEnumerable collection, object context)
		{
			if (collection is null) throw new ArgumentNullException(nameof(collection));
			if (context is null) throw new ArgumentNullException(nameof(context));

		}

		public void DisableCollectionSynchronization(IEnumerable colelction)
		{
			if (colelction is null) throw new ArgumentNullException(nameof(colelction));

		}
	}
}
