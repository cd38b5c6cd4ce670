/*
 * Equality comparer that treats two operations as duplicates when they target equal file records
 * and, if both carry the same kind of hash, equal hashes. A shared static Instance is exposed
 * because the comparer holds no state.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class CompareFileRecordAndFileHashOnOperations : IEqualityComparer<Operation>
    {
        public static readonly CompareFileRecordAndFileHashOnOperations Instance =
            new CompareFileRecordAndFileHashOnOperations();

        public bool Equals([CanBeNull] Operation op1, [CanBeNull] Operation op2)
        {
            // Any null operation or null record makes the pair unequal, even when both sides are
            // null.
            if (op1 == null)
            {
                return false;
            }

            if (op2 == null)
            {
                return false;
            }

            if (op1.FileRecord == null)
            {
                return false;
            }

            if (op2.FileRecord == null)
            {
                return false;
            }

            // The records are compared by value, so two loaded copies of the same row are equal.
            if (op1.FileRecord != op2.FileRecord)
            {
                return false;
            }

            // With different hash types the hashes are never compared, so equal records alone make
            // the operations equal.
            if (op1.FileHashType == op2.FileHashType)
            {
                try
                {
                    if (!Equals(op1.FileHash, op2.FileHash))
                    {
                        return false;
                    }
                }
                catch (OperationCanceledException) { }
            }

            return true;
        }

        public int GetHashCode(Operation obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "[NullGuard] obj is null.");
            }

            return obj.FileRecord?.GetHashCode() ?? 0;
        }
    }
}
