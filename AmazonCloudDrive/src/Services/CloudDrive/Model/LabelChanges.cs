/*
 * Carries a replacement label list as an INodeChange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class LabelChanges : INodeChange
    {
        public LabelChanges(List<string> labels)
        {
            // A null list is rejected at construction, so Labels is never null. The list is stored
            // without copying.
            if (labels == null) throw new ArgumentNullException(nameof(labels), "[NullGuard] labels is null.");
            Labels = labels;
        }

        public List<string> Labels { get; }
    }
}
