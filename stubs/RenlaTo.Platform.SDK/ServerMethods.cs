// Stand-in for the platform SDK's server calls (assets, queues, credentials, schedules, drives,
// queue item files, distributed locks, business events, job checkpoints), served by the server
// stand-in's records (ServerRecords).
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.Assets;
using RenlaTo.Platform.SDK.Model.Server.Credentials;
using RenlaTo.Platform.SDK.Model.Server.DistributedLocks;
using RenlaTo.Platform.SDK.Model.Server.IntegrationEvents;
using RenlaTo.Platform.SDK.Model.Server.Jobs;
using RenlaTo.Platform.SDK.Model.Server.Queues;
using RenlaTo.Platform.SDK.Model.Server.Schedules;
using RenlaTo.Platform.SDK.Model.Server.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaTo.Platform.SDK.HelperMethods.General
{
    public static class UtilityMethods
    {
        /// <summary>The session's app ids are the app id; the stand-in does not scope records by app.</summary>
        public static string GetGlobalAppIds(string appIds) => appIds;
    }
}

namespace RenlaTo.Platform.SDK.HelperMethods.Server
{
    public static class AssetMethods
    {
        public static Asset GetAssetByName(UserInfo userInfo, string name, string type) =>
            ServerRecords.Read(userInfo, r => r.Assets.FirstOrDefault(a => a.Name == name && a.Type == type));
    }

    public static class QueueMethods
    {
        public static Queue GetQueueByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.Queues.FirstOrDefault(q => q.Name == name));
    }

    public static class CredentialMethods
    {
        public static Credential GetCredentialByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.Credentials.FirstOrDefault(c => c.Name == name));
    }

    public static class ScheduleMethods
    {
        public static ScheduleViewModel GetScheduleViewByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.Schedules.FirstOrDefault(s => s.Name == name));
    }

    public static class StorageMethods
    {
        public static StorageDrive GetDriveByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.StorageDrives.FirstOrDefault(d => d.Name == name));
    }

    public static class QueueItemMethods
    {
        /// <summary>Stores a copy of each file under a new attachment record of the queue item.</summary>
        public static Task AttachFiles(UserInfo userInfo, Guid? queueItemId, List<string> files)
        {
            foreach (var file in files)
            {
                var attachment = new QueueItemAttachment { Id = Guid.NewGuid(), QueueItemId = queueItemId, Name = Path.GetFileName(file) };
                File.Copy(file, ServerRecords.StoredFile(userInfo, attachment.Id));
                ServerRecords.Change(userInfo, r => { r.QueueItemAttachments.Add(attachment); return attachment; });
            }
            return Task.CompletedTask;
        }
    }

    public static class DistributedLockMethods
    {
        public static readonly TimeSpan Lease = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Creates the named lock on first use and locks it with a new transaction key and lease;
        /// null while another holder's lease runs.
        /// </summary>
        public static DistributedLockStatus AcquireDistributedLock(UserInfo userInfo, string lockName) => ServerRecords.Change(userInfo, r =>
        {
            if (!r.DistributedLocks.TryGetValue(lockName, out var status))
                r.DistributedLocks[lockName] = status = new DistributedLockStatus { DistributedLockId = Guid.NewGuid(), AppDefinitionId = ParseId(userInfo.AppId) };
            var now = DateTime.UtcNow;
            if (status.IsLocked && status.LockedUntilUTC > now)
                return null;
            status.Id = Guid.NewGuid();
            status.IsLocked = true;
            status.LockedBy = Environment.UserName;
            status.LockTransactionKey = Guid.NewGuid();
            status.LockedOnUTC = now;
            status.LockedUntilUTC = now + Lease;
            status.LockedEndTimeUTC = null;
            return status;
        });

        /// <summary>Extends the lease of the lock held with this transaction key.</summary>
        public static DistributedLockStatus RenewDistributedLock(UserInfo userInfo, string transactionKey) => ServerRecords.Change(userInfo, r =>
        {
            var status = Held(r, transactionKey);
            status.Id = Guid.NewGuid();
            status.LockedUntilUTC = DateTime.UtcNow + Lease;
            return status;
        });

        /// <summary>Unlocks the lock held with this transaction key.</summary>
        public static DistributedLockStatus ReleaseDistributedLock(UserInfo userInfo, string transactionKey) => ServerRecords.Change(userInfo, r =>
        {
            var status = Held(r, transactionKey);
            status.Id = Guid.NewGuid();
            status.IsLocked = false;
            status.LockedEndTimeUTC = DateTime.UtcNow;
            return status;
        });

        public static DistributedLockStatus GetLatestStatus(UserInfo userInfo, string lockId) =>
            ServerRecords.Read(userInfo, r => r.DistributedLocks.Values.FirstOrDefault(s => s.DistributedLockId?.ToString() == lockId));

        private static DistributedLockStatus Held(ServerRecords records, string transactionKey) =>
            records.DistributedLocks.Values.FirstOrDefault(s => s.IsLocked && s.LockTransactionKey?.ToString() == transactionKey)
            ?? throw new DataException("No distributed lock is held with transaction key '" + transactionKey + "'");

        private static Guid? ParseId(string id) => Guid.TryParse(id, out var guid) ? guid : (Guid?)null;
    }

    public static class BusinessEventMethods
    {
        public static BusinessEvent GetBusinessEventByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.BusinessEvents.FirstOrDefault(e => e.Name == name));

        public static Task RaiseBusinessEvent(UserInfo userInfo, string entityName, string entityId, string message, string payloadJson, BusinessEvent businessEvent) => ServerRecords.Change(userInfo, r =>
        {
            r.RaisedBusinessEvents.Add(new RaisedBusinessEvent
            {
                BusinessEventName = businessEvent.Name,
                EntityType = entityName,
                EntityId = entityId,
                Message = message,
                PayloadJson = payloadJson,
                RaisedOnUTC = DateTime.UtcNow
            });
            return Task.CompletedTask;
        });
    }

    public static class JobMethods
    {
        public static JobCheckpoint GetJobCheckpointById(UserInfo userInfo, Guid checkpointId, int retries) =>
            ServerRecords.Read(userInfo, r => r.JobCheckpoints.FirstOrDefault(c => c.Id == checkpointId));
    }

    /// <summary>
    /// Polls the server's records in the background for a checkpoint of the given name that was
    /// registered after polling started.
    /// </summary>
    public class CheckpointPolling
    {
        private readonly string checkpointName;
        private readonly UserInfo server;
        private Timer timer;
        private HashSet<Guid> knownCheckpoints;
        private volatile bool checkpointReceived;

        public CheckpointPolling(string checkpointName, string serverUrl, string tenantKey)
        {
            this.checkpointName = checkpointName;
            server = new UserInfo { ServerUrl = serverUrl, TenantKey = tenantKey };
        }

        public bool CheckpointReceived => checkpointReceived;

        public Guid CheckpointId { get; private set; }

        public void StartCheckpointPolling()
        {
            knownCheckpoints = ServerRecords.Read(server, r => new HashSet<Guid>(r.JobCheckpoints.Select(c => c.Id)));
            timer = new Timer(_ => Poll(), null, 0, 200);
        }

        public void StopCheckpointPolling() => timer?.Dispose();

        private void Poll()
        {
            lock (this)
            {
                if (checkpointReceived)
                    return;
                var checkpoint = ServerRecords.Read(server, r => r.JobCheckpoints.FirstOrDefault(c => c.Name == checkpointName && !knownCheckpoints.Contains(c.Id)));
                if (checkpoint == null)
                    return;
                CheckpointId = checkpoint.Id;
                checkpointReceived = true;
            }
        }
    }
}
