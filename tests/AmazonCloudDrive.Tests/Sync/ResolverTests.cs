/*
 * Tests the sync resolver and its rules as the app's own Autofac modules build them, not as
 * constructed by hand. A lazily built container is shared by every test in the class; Resolve
 * fetches from it and throws with the type's name when the container returns nothing. The tests
 * check that every rule type in the resolver's lists resolves, ask the resolver for an operation
 * on a new local folder, pass pairs of local and cloud rules through the conflict rules in the
 * resolver's order via Settle, and check the naming of conflict copies. Belonging to
 * AppStateCollection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Services.FilesSync.SyncRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using Autofac;
using Newtonsoft.Json.Linq;
using AmazonCloudDrive.Tests.UI;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The resolver and its rules as the app's container builds them.
    [Collection(AppStateCollection.Name)]
    public class ResolverTests
    {
        // Services the rules are built with that no class of the app implements yet stand in with
        // one that does nothing while they are missing: the changes service (the node service only
        // subscribes to it) and the scanners (only asked to scan).
        private sealed class NoChanges : ICloudDriveChangesService
        {
            /// <summary>
            /// Reports that no changes were fetched; the observables below never emit, so
            /// subscribers wait forever and receive nothing.
            /// </summary>
            public Task<bool> GetLatestChanges() => Task.FromResult(false);
            public IObservable<bool> Completed => Observable.Never<bool>();
            public IObservable<long> ChangesFound => Observable.Never<long>();
            public IObservable<List<JObject>> NodesChanged => Observable.Never<List<JObject>>();
            public IObservable<bool> GetChangesStuck => Observable.Never<bool>();
            public bool IsGettingChanges => false;
            public void ForceColdBoot() { }
        }

        public class NoScans : DispatchProxy
        {
            /// <summary>
            /// Every call on the proxied interface returns null, whatever the method's return type.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        private static bool IsMissing(Type service) =>
            !typeof(App).Assembly.GetTypes().Any(t => !t.IsInterface && service.IsAssignableFrom(t));

        // The container as App.BootstrapDependencyInjection builds it, kept by this class (App's
        // statics are left to the tests that set them), with the customer signed in as the sign-in
        // registers it: its info and settings on the resolver.
        private static readonly Lazy<AutofacDependencyResolver> Locator = new Lazy<AutofacDependencyResolver>(() =>
        {
            // Set before the container is built or any service resolved, so storage paths the app
            // derives from HOME fall inside a fresh temp folder.
            System.Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("resolver-home").FullName);
            var builder = new ContainerBuilder();
            builder.RegisterLogger();
            builder.RegisterAssemblyModules(typeof(App).Assembly);
            builder.RegisterSource(new AutofacDependencyResolver.RuntimeRegistrationSource());
            var locator = new AutofacDependencyResolver(builder.Build());

            var appInfo = (IAppInfo)locator.GetService(typeof(IAppInfo));
            // Created up front so databases opened later find their folder in place.
            Directory.CreateDirectory(appInfo.DatabaseStoragePath);
            // The customer's database file names come from this profile through
            // GetCustomerDatabaseFileName, so the settings file is specific to this customer.
            var customer = CustomerInfo.CreateFromPandaProfileResponse(new PandaGetUserProfileResponse { user_id = "A1", email = "a1@example.com" });
            var settingsPath = Path.Combine(appInfo.LocalStoragePath, customer.GetCustomerDatabaseFileName("settings.json"));
            // The customer is registered before the settings, in the order the sign-in uses.
            locator.RegisterConstant(customer, typeof(ICustomerInfo));
            // The settings sit on a settings database at settingsPath and on the app settings the
            // container already holds.
            locator.RegisterConstant(new CustomerSettings(new SettingsDatabase(settingsPath), (IAppSettings)locator.GetService(typeof(IAppSettings))), typeof(ICustomerSettings));
            if (IsMissing(typeof(ICloudDriveChangesService)))
            {
                locator.RegisterConstant(new NoChanges(), typeof(ICloudDriveChangesService));
            }
            if (IsMissing(typeof(IFolderScannerService)))
            {
                locator.RegisterConstant(DispatchProxy.Create<IFolderScannerService, NoScans>(), typeof(IFolderScannerService));
            }
            if (IsMissing(typeof(ICloudDriveScannerService)))
            {
                locator.RegisterConstant(DispatchProxy.Create<ICloudDriveScannerService, NoScans>(), typeof(ICloudDriveScannerService));
            }
            return locator;
        });

        private static T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>
        /// With a null result this throws with the type's name, so a failing Assert.All names the
        /// type that could not be built.
        /// </summary>
        private static object Resolve(Type type) => Locator.Value.GetService(type) ?? throw new InvalidOperationException(type.Name);

        private static SyncEvent Event(EventSource source) => new SyncEvent { EventSource = source, ChangeType = ChangeType.Create, Timestamp = DateTimeOffset.Now };

        [Fact]
        public async Task ContainerBuildsEveryListedRuleAndTheResolverCreatesANewLocalFolderInTheCloud()
        {
            // Every type in each of the resolver's three lists must resolve and implement the
            // matching rule interface.
            Assert.All(Resolver.LocalRuleTypes, t => Assert.IsAssignableFrom<ILocalRule>(Resolve(t)));
            Assert.All(Resolver.CloudRuleTypes, t => Assert.IsAssignableFrom<ICloudRule>(Resolve(t)));
            Assert.All(Resolver.OperationConflictRuleTypes, t => Assert.IsAssignableFrom<IRuleConflictRule>(Resolve(t)));

            // A real folder on disk, because the local rules inspect the path.
            var folder = Directory.CreateTempSubdirectory("sync-folder").CreateSubdirectory("Trips").FullName;
            var record = new FilesSyncRecord { LocalPath = folder, TargetType = TargetType.Folder };

            // Null node and last-synced node: the folder has no cloud counterpart yet.
            var operation = await Resolve<IResolver>().GetOperation(null, null, record, Event(EventSource.FileSystemWatcher), CancellationToken.None);

            Assert.IsType<CreateCloudFolderOperation>(operation);
            // The operation just returned is not yet counted as resolved.
            Assert.False(Resolve<IResolver>().IsResolved(operation));
        }

        // The first conflict rule of the resolver's list that claims the pair, as the resolver asks them.
        private static async Task<IRuleConflictRule> Settle(IRule localRule, IRule cloudRule, FilesSyncRecord record, Node node, Node lastSyncNode = null)
        {
            // Rules are asked in list order and the first that claims the pair wins, so order in
            // OperationConflictRuleTypes decides the outcome; null means none claimed it.
            foreach (var rule in Resolver.OperationConflictRuleTypes.Select(t => (IRuleConflictRule)Resolve(t)))
            {
                // Without a separate lastSyncNode, the same node serves as both the current and
                // the last-synced cloud state.
                if (await rule.CanHandleConflict((ILocalRule)localRule, (ICloudRule)cloudRule, node, lastSyncNode ?? node, record, CancellationToken.None))
                {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// The path does not exist on disk; NodeId "n1" matches FileNode.
        /// </summary>
        private static FilesSyncRecord Record(TargetType targetType, SyncStatus status = SyncStatus.Synced) =>
            new FilesSyncRecord { LocalPath = "/nowhere/item", TargetType = targetType, Status = status, NodeId = "n1" };

        private static readonly Node FileNode = new Node { NodeId = "n1", Kind = "FILE", Status = "AVAILABLE", Name = "item" };

        [Fact]
        public async Task ChangesOnBothSidesOfAFileKeepTheChangedSide()
        {
            // Updated on both sides: the local version is copied aside and the cloud's comes down.
            var both = await Settle(Resolve<UpdateCloudFileRule>(), Resolve<UpdateLocalFileRule>(), Record(TargetType.File), FileNode);
            Assert.IsType<UpdateLocalFileKeepingConflictCopyOperation>(both.GetOperation(FileNode, FileNode, Record(TargetType.File)));

            // Deleted locally, moved in the cloud: downloaded again, not trashed; likewise when only
            // the nodes show the cloud's change (the cloud rules leave a file gone locally alone).
            var deleted = await Settle(Resolve<TrashCloudNodeRule>(), Resolve<MoveLocalFileRule>(), Record(TargetType.File), FileNode);
            Assert.IsType<DownloadFileRule>(deleted.ChosenRule);
            // The two nodes differ only in MD5 ("b" now, "a" when last synced), which shows a
            // cloud content change with no cloud rule passed.
            var updatedNode = new Node { NodeId = "n1", Kind = "FILE", Status = "AVAILABLE", Name = "item", ContentProperties = new ContentProperties { MD5 = "b" } };
            var syncedNode = new Node { NodeId = "n1", Kind = "FILE", Status = "AVAILABLE", Name = "item", ContentProperties = new ContentProperties { MD5 = "a" } };
            var updated = await Settle(Resolve<TrashCloudNodeRule>(), null, Record(TargetType.File), updatedNode, syncedNode);
            Assert.IsType<DownloadFileRule>(updated.ChosenRule);

            // Moved locally, trashed in the cloud: kept and uploaded again.
            var moved = await Settle(Resolve<MoveCloudFileRule>(), Resolve<DeleteLocalSyncedFileRule>(), Record(TargetType.File), FileNode);
            Assert.IsType<TrashedInCloudUnsyncedFileRule>(moved.ChosenRule);
            Assert.IsType<ClearMetadataOperation>(moved.GetOperation(FileNode, FileNode, Record(TargetType.File)));

            // Renamed locally while trashed in the cloud before it synced: the cloud rule's upload wins.
            var cloudRule = Resolve<TrashedInCloudUnsyncedFileRule>();
            // A Waiting record stands for a file not synced yet.
            var renamed = await Settle(Resolve<RenameCloudFileRule>(), cloudRule, Record(TargetType.File, SyncStatus.Waiting), FileNode);
            Assert.Same(cloudRule, renamed.ChosenRule);
        }

        [Fact]
        public async Task AFolderDeletedLocallyGoesToTheTrashWhateverTheCloudDidAndDeletedOnBothSidesOnlyLosesItsRecord()
        {
            var localRule = Resolve<TrashCloudNodeRule>();
            var renamed = await Settle(localRule, Resolve<RenameLocalFolderRule>(), Record(TargetType.Folder), FileNode);
            Assert.Same(localRule, renamed.ChosenRule);

            var trashedNode = new Node { NodeId = "n1", Kind = "FOLDER", Status = "TRASH", Name = "item" };
            // The TRASH status marks the folder as deleted in the cloud as well.
            var gone = await Settle(localRule, Resolve<DeleteTrashedInCloudRecordRule>(), Record(TargetType.Folder), trashedNode);
            Assert.IsType<DeleteRecordOperation>(gone.GetOperation(trashedNode, trashedNode, Record(TargetType.Folder)));
        }

        [Fact]
        public async Task NothingToDoOnEitherSideMarksALinkedItemSyncedButNotAnErroredOne()
        {
            // A real one-byte file, so the local rule finds the item present and unchanged.
            var path = Path.Combine(Directory.CreateTempSubdirectory("sync-folder").FullName, "item");
            File.WriteAllBytes(path, new byte[] { 1 });
            var waiting = new FilesSyncRecord { LocalPath = path, TargetType = TargetType.File, Status = SyncStatus.Waiting, NodeId = "n1" };
            var errored = new FilesSyncRecord { LocalPath = path, TargetType = TargetType.File, Status = SyncStatus.Errored, NodeId = "n1" };
            var noChange = Resolve<LocalNoChangeRule>();

            var settled = await Settle(noChange, null, waiting, FileNode);
            Assert.IsType<SetStatusToSyncedOperation>(settled.GetOperation(FileNode, FileNode, waiting));
            // An errored record is claimed by no conflict rule, so Settle returns null.
            Assert.Null(await Settle(noChange, null, errored, FileNode));
        }

        [Fact]
        public void TheKeptLocalCopyTakesTheFirstFreeConflictName()
        {
            // Only the plain conflict name is taken, so the next free one carries " 2"; the suffix
            // goes before the extension, or at the end for a path without one.
            var taken = new HashSet<string> { "/sync/a (conflicted copy).jpg" };
            Assert.Equal("/sync/a (conflicted copy 2).jpg", UpdateLocalFileKeepingConflictCopyOperation.GetConflictCopyPath("/sync/a.jpg", taken.Contains));
            Assert.Equal("/sync/b (conflicted copy)", UpdateLocalFileKeepingConflictCopyOperation.GetConflictCopyPath("/sync/b", taken.Contains));
        }
    }
}
