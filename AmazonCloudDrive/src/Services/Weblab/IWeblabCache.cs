/*
 * Keeps weblab assignments by name. Save takes an Assignment, while TryGet and GetAll return
 * CachedAssignment values, and Purge clears either all entries or a single name.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    using System.Collections.Generic;
    using Amazon.CloudDrive.Services.Weblab.Model;
    using JetBrains.Annotations;

    public interface IWeblabCache
    {
        /// <summary>
        /// The out assignment is annotated CanBeNull.
        /// </summary>
        bool TryGet(string weblabName, [CanBeNull] out CachedAssignment assignment);
        IReadOnlyDictionary<string, CachedAssignment> GetAll();
        void Save(string webLabName, Assignment assignment);
        void Purge();
        void Purge(string weblabName);
    }
}
